/*
 * Reads a SpreadsheetML (Excel XML) file, located through the current web request's server path
 * mapping, into a DataTable whose columns all hold strings. Load opens an XmlTextReader in loadXml
 * and, only if that succeeds, reads through it once in CreateDataTableEx. The Data elements of the
 * first Row become the column names, and each later Row becomes one data row. Errors are not
 * thrown to the caller; they are appended to a message exposed by ErrorMessage, and Load returns
 * false. ExcelDataTable hands out a copy of the filled table.
 */
using System;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Data;

namespace GlobalFunction
{
    public class ExcelXmlFileReader
    {
        private string m_FilePath;
        private DataTable m_DataTable;
        private XmlTextReader m_xmlReader;
        private string m_errMess;
        /// <summary>
        /// Maps each column's ordinal position (0, 1, 2 and so on) to its header name, in the order
        /// the header cells are read.
        /// </summary>
        private System.Collections.Hashtable m_Columns;

        /// <summary>
        /// SpreadsheetML attribute that gives a cell's 1-based column position when earlier cells
        /// in the row are left out.
        /// </summary>
        const string strIndexAttribute = "ss:Index";

        public ExcelXmlFileReader()
        {
            m_FilePath = "";
            m_DataTable = new DataTable("XmlRootTable");
            m_errMess = "";
        }

        public bool Load(string FilePath)
        {
            bool success = false;
            m_FilePath = FilePath;

            success = loadXml(FilePath);
            if (success)
            {
                // Parsing runs only once a reader exists, and the error text builds up across both
                // steps.
                success = CreateDataTableEx();
            }

            return success;
        }

        public string AbsoluteFilePath
        {
            get
            {
                if (m_FilePath != "")
                {
                    // A path with no colon after its first character, such as a virtual path, is
                    // mapped against the web application; a path like C:\data\a.xml is returned as
                    // given.
                    if (m_FilePath.IndexOf(":") <= 0)
                    {
                        return HttpContext.Current.Server.MapPath(m_FilePath);
                    }
                    else
                    {
                        return m_FilePath;
                    }
                }
                else
                {
                    return m_FilePath;
                }
            }
        }
        public string ErrorMessage
        {
            get
            {
                return m_errMess;
            }
        }
        public DataTable ExcelDataTable
        {
            get
            {
                // Returns a copy, so changes the caller makes do not reach the table held here.
                return m_DataTable.Copy();
            }
        }

        private bool loadXml(string filePath)
        {
            bool success = false;

            try
            {
                m_xmlReader = new XmlTextReader(HttpContext.Current.Server.MapPath(filePath));
                // With no resolver, external references such as DTDs are not fetched while
                // reading.
                m_xmlReader.XmlResolver = null;

                success = true;
            }
            catch (XmlSchemaException xmlschExp)
            {
                m_errMess = m_errMess + xmlschExp.Message;
            }
            catch (XmlException xmlExp)
            {
                m_errMess = m_errMess + xmlExp.Message;
            }
            catch (Exception exp)
            {
                m_errMess = m_errMess + exp.Message;
            }

            return success;
        }

        private bool CreateDataTableEx()
        {
            bool success = false;

            try
            {

                //If there is no reader, record the error
                if (m_xmlReader == null)
                {
                    m_errMess = m_errMess + "\n" + AdminStudio.Globalization.Language.GetString("XML_Root_Element_null_error");
                }
                else
                {
                    // The first Row is treated as the header, and isHeader stays true until that
                    // row's end tag is read.
                    bool isHeader = true;
                    // rowIndex is the column position the next cell in the current row will take;
                    // cellIndex is the position of the cell being read now.
                    int rowIndex = 0;
                    int cellIndex = 0;
                    DataRow newRow = null;
                    m_Columns = new System.Collections.Hashtable();

                    while (m_xmlReader.Read())
                    {
                        //Create a New DataRow When <Row> element start
                        if (!isHeader)
                        {
                            // The header row's end tag never reaches this block, because isHeader
                            // is cleared only further down, after this check.
                            if (m_xmlReader.Name == "Row")
                            {
                                if (m_xmlReader.IsStartElement())
                                {
                                    newRow = m_DataTable.NewRow();
                                }
                                else
                                {
                                    //Add The datarow to the DataTable When </Row> meet
                                    m_DataTable.Rows.Add(newRow);
                                    rowIndex = 0;
                                }
                            }

                            if (m_xmlReader.Name == "Cell" && m_xmlReader.IsStartElement())
                            {
                                string cellIndexAttr = m_xmlReader.GetAttribute(strIndexAttribute);
                                if (cellIndexAttr != null)
                                {
                                    // ss:Index is 1-based: after a cell at position 0, a cell with
                                    // ss:Index="4" gets cellIndex 3, and the next cell without an
                                    // index lands at 4, leaving positions 1 and 2 empty.
                                    rowIndex = int.Parse(cellIndexAttr) - 1;
                                }
                                cellIndex = rowIndex;
                                rowIndex++;
                            }
                        }

                        if (m_xmlReader.Name == "Row")
                        {
                            if (!m_xmlReader.IsStartElement())
                            {
                                isHeader = false;
                            }
                        }

                        if (m_xmlReader.Name == "Data")
                        {

                            if (isHeader)
                            {
                                //Fill in Columns
                                DataColumn newCol = new DataColumn();
                                // ReadInnerXml returns the cell text and moves the reader past the
                                // Data end tag.
                                newCol.Caption = m_xmlReader.ReadInnerXml();
                                newCol.ColumnName = newCol.Caption;
                                newCol.DataType = System.Type.GetType("System.String");

                                m_DataTable.Columns.Add(newCol);
                                // The key is taken from Count before the add, so the keys run 0,
                                // 1, 2 in column order.
                                m_Columns.Add(m_Columns.Count, newCol.ColumnName);
                            }
                            else
                            {
                                //Fill in rows
                                if (m_xmlReader.IsStartElement())
                                {
                                    if (m_xmlReader.Name == "Data")
                                    {
                                        // The value goes into the column position worked out from
                                        // the enclosing Cell.
                                        newRow[cellIndex] = m_xmlReader.ReadInnerXml();
                                    }
                                }
                            }
                        }
                    }
                }

                success = true;
            }
            catch (Exception exp)
            {
                // Any failure, such as a duplicate header name or a cell beyond the last column,
                // stops parsing, and rows already added stay in the table.
                m_errMess = m_errMess + "\n" + AdminStudio.Globalization.Language.GetString("XML_File_reading_Internal_error") + exp.Message;
            }

            return success;
        }
    }
}
