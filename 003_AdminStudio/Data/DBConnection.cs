using System;
using System.Data;
using System.Data.Common;

namespace AdminStudio.Data
{
    /// <summary>
    /// The connection a DBProvider shares with its callers: while it is open, the provider runs its commands
    /// on it, inside the transaction begun on it (until that is committed or rolled back).
    /// </summary>
    public class DBConnection : IDisposable
    {
        private readonly DbConnection m_oConnection;
        private TrackedTransaction m_oTransaction;

        internal DBConnection(DbConnection connection)
        {
            m_oConnection = connection;
        }

        internal DbConnection Connection
        {
            get { return m_oConnection; }
        }

        /// <summary>The ADO.NET transaction commands must join, or null.</summary>
        internal DbTransaction ActiveTransaction
        {
            // A committed, rolled-back or disposed transaction is hidden here, so commands stop
            // enlisting in it once it has ended.
            get { return m_oTransaction != null && !m_oTransaction.Done ? m_oTransaction.Inner : null; }
        }

        public ConnectionState State
        {
            get { return m_oConnection.State; }
        }

        /// <summary>The live (neither committed nor rolled back) transaction of this connection, or null.</summary>
        public IDbTransaction Transaction
        {
            get { return m_oTransaction != null && !m_oTransaction.Done ? m_oTransaction : null; }
        }

        public void Open()
        {
            // Safe to call on an already open connection; it does nothing then.
            if (m_oConnection.State != ConnectionState.Open)
                m_oConnection.Open();
        }

        public void Close()
        {
            if (m_oTransaction != null)
            {
                m_oTransaction.Dispose();
                m_oTransaction = null;
            }
            m_oConnection.Close();
        }

        public IDbTransaction BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.ReadCommitted);
        }

        public IDbTransaction BeginTransaction(IsolationLevel level)
        {
            Open();
            // Opens the connection if needed, so callers need not call Open first.
            m_oTransaction = new TrackedTransaction(m_oConnection.BeginTransaction(level));
            return m_oTransaction;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>A transaction that knows when it has ended.</summary>
        private sealed class TrackedTransaction : IDbTransaction
        {
            internal readonly DbTransaction Inner;
            internal bool Done;

            internal TrackedTransaction(DbTransaction inner) { Inner = inner; }

            /// <summary>
            /// Returns null once ended, in line with ADO.NET transactions, which drop their
            /// connection after commit or rollback.
            /// </summary>
            public IDbConnection Connection { get { return Done ? null : Inner.Connection; } }
            public IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
            /// <summary>
            /// Done is set only after the inner call returns, so a failed Commit or Rollback leaves
            /// the transaction live.
            /// </summary>
            public void Commit() { Inner.Commit(); Done = true; }
            public void Rollback() { Inner.Rollback(); Done = true; }

            public void Dispose()
            {
                // Done is set before the inner dispose, so the transaction counts as ended even if
                // disposing throws.
                Done = true;
                Inner.Dispose();
            }
        }
    }
}
