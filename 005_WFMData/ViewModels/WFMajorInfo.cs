/*
 * Holders for workflow template items and for branching by condition value. WFMajorInfo keeps one
 * major item's template, position, counts, condition and neighbour links in public fields. Its
 * constructor sets every string to empty and every number to zero. ConditionValueWorkflow holds
 * one condition id with an ArrayList of ValueWorkflow pairs, each mapping a condition value to the
 * next workflow id.
 */
namespace WFM.Data.ViewModels
{
    public class WFMajorInfo
    {
        public string strTemplateID;
        public string strItemID;
        public int nItemType;		
        public int nSortOrder;		
        public int nMajorItemCount;		
        public string strTemplateName;			
        public string strItemName;				
        public string strTemplateFileURL;		
        /// <summary>
        /// nAsWorkflowID is a double, unlike the int counters around it.
        /// </summary>
        public double nAsWorkflowID;
        public int nAppCount;
        public int nConditionStatus;		
        public string strConditionID;		
        public string strSelectionValue;		
        public string strPreviousItemID;		
        public string strNextItemID;		
        public int nLinkToBranch;		
        public int nLinkToMerge;		
        public string strPrevItemTypeForAddNew;		
        public string strPrevItemIDForAddNew;	
        public string strPrevItemNameForAddNew;		
        /// <summary>
        /// Sets all strings to "" and all numbers to 0, so no field of a new instance is null.
        /// </summary>
        public WFMajorInfo()
        {
            strTemplateID	    = "";
            strItemID			= "";
            nItemType			= 0;
            nSortOrder			= 0;
            nMajorItemCount		= 0;	
            strTemplateName		= "";		
            strItemName			= "";			
            strTemplateFileURL	= "";	
            nAppCount			= 0;
            nAsWorkflowID       = 0;

            nConditionStatus			= 0;		
            strConditionID			    = "";		
            strSelectionValue			= "";		
            strPreviousItemID			= "";		
            strNextItemID				= "";		
            nLinkToBranch				= 0;		
            nLinkToMerge				= 0;		
            strPrevItemTypeForAddNew	= "";		
            strPrevItemIDForAddNew		= "";	
            strPrevItemNameForAddNew	= "";		
        }
    }

    public class ConditionValueWorkflow
    {
        private string _conditionID = string.Empty;
        /// <summary>
        /// Non-generic list; each entry added by Add is a ValueWorkflow, and readers must cast
        /// entries back to that type.
        /// </summary>
        System.Collections.ArrayList _listValueWorkflow = new System.Collections.ArrayList();
        /// <summary>
        /// The condition id is fixed here; ConditionID has no setter.
        /// </summary>
        public ConditionValueWorkflow(string conditionID)
        {
            _conditionID = conditionID;
            _listValueWorkflow.Clear();
        }

        public string ConditionID
        {
            get
            {
                return _conditionID;
            }
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so a caller's changes show up in this
        /// object.
        /// </summary>
        public System.Collections.ArrayList ValueWorkflowList
        {
            get
            {
                return _listValueWorkflow;
            }
        }

        /// <summary>
        /// Wraps the pair in a new ValueWorkflow and appends it. Nothing is checked, so duplicate
        /// values and null ids are both kept in insertion order.
        /// </summary>
        public void Add(string conditionValue, string nextWorkflowID)
        {
            ValueWorkflow valueWorkflow = new ValueWorkflow();
            valueWorkflow.Value = conditionValue;
            valueWorkflow.NextWorkFlowID = nextWorkflowID;
            _listValueWorkflow.Add(valueWorkflow);
        }
    }

    /// <summary>
    /// One pair of a condition value and the id of the workflow it leads to.
    /// </summary>
    public class ValueWorkflow
    {
        private string _value;
        private string _nextWorkflowID;
        public ValueWorkflow()
        {

        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value; 
            }
        }

        public string NextWorkFlowID
        {
            get
            {
                return _nextWorkflowID;
            }
            set
            {
                _nextWorkflowID = value; 
            }
        }


    }
}
