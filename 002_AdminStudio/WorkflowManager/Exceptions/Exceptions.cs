using System;
using System.Security.Permissions;

namespace AdminStudio.Public.WorkflowManager.Exceptions
{
    #region BaseException

    //==============================================================================
    // BaseException class
    //
    /// <summary>
    /// Base Exception Class.
    /// </summary>
    //
    //==============================================================================
    public class BaseException : ApplicationException
    {
        string _Message = string.Empty;
        Exception _InnerException;

        /// <summary>
        /// Every subclass below uses only this message-only constructor. They therefore carry no
        /// inner exception and no "Info" entry.
        /// </summary>
        public BaseException(string Message)
            : base(Message)
        {
            _Message = Message;
        }

        public BaseException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {
            _Message = Message;
            _InnerException = InnerException;
        }

        /// <summary>
        /// The detail text goes into Data under the key "Info", and the message stays unchanged.
        /// Callers such as SubmitApplicationRequestEx rely on this to pass the joined validation
        /// errors.
        /// </summary>
        public BaseException(string Message, string Information)
            : base(Message)
        {
            _Message = Message;
            this.Data.Add("Info", Information);
        }
    }
    #endregion

    #region RoleNotFound

    //==============================================================================
    // RoleNotFound class
    //
    /// <summary>
    /// Exception raised when Role is not found.
    /// </summary>
    //
    //==============================================================================
    public class RoleNotFound : BaseException
    {
        public RoleNotFound(string Message) : base(Message) { }
    }
    #endregion

    #region ProjectNotFound

    //==============================================================================
    // ProjectNotFound class
    //
    /// <summary>
    /// Exception raised when Project is not found.
    /// </summary>
    //
    //==============================================================================
    public class ProjectNotFound : BaseException
    {
        public ProjectNotFound(string Message) : base(Message) { }
    }
    #endregion

    #region DataGroupNotFound

    //==============================================================================
    // DataGroupNotFound class
    //
    /// <summary>
    /// Exception raised when Data Group is not found.
    /// </summary>
    //
    //==============================================================================
    public class DataGroupNotFound : BaseException
    {
        public DataGroupNotFound(string Message) : base(Message) { }
    }
    #endregion

    #region DataItemNotFound

    //==============================================================================
    // DataItemNotFound class
    //
    /// <summary>
    /// Exception raised when Data Item is not found.
    /// </summary>
    //
    //==============================================================================
    public class DataItemNotFound : BaseException
    {
        public DataItemNotFound(string Message) : base(Message) { }
    }
    #endregion

    #region UserNotFound

    //==============================================================================
    // UserNotFound class
    //
    /// <summary>
    /// Exception raised when User is not found.
    /// </summary>
    //
    //==============================================================================
    public class UserNotFound : BaseException
    {
        public UserNotFound(string Message) : base(Message) { }
    }
    #endregion

    #region ApplicationRequestFailed

    //==============================================================================
    // ApplicationRequestFailed class
    //
    /// <summary>
    /// Exception thrown by AMS API when Application Request submission fails.
    /// </summary>
    //
    //==============================================================================
    public class ApplicationRequestFailed : BaseException
    {
        /// <summary>
        /// SubmitApplicationRequestEx throws a plain BaseException when validation fails, so
        /// catching only this type will not see that case.
        /// </summary>
        public ApplicationRequestFailed(string Message) : base(Message) { }
    }
    #endregion

    #region AmbiguousMatchException

    //==============================================================================
    // AmbiguousMatchException class
    //
    /// <summary>
    /// Exception thrown by AMS API when there is ambiguous match.
    /// </summary>
    //
    //==============================================================================
    public class AmbiguousMatchException : BaseException
    {
        /// <summary>
        /// This type lives in this namespace and is unrelated to
        /// System.Reflection.AmbiguousMatchException. A catch for the reflection type will not
        /// catch it.
        /// </summary>
        public AmbiguousMatchException(string Message) : base(Message) { }
    }
    #endregion
}
