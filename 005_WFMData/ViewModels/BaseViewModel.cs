using System.ComponentModel.DataAnnotations;
using System.Web;
using WFM.CommonHelper.Helperclasses;

namespace WFM.Data.ViewModels
{
    /// <summary>
    /// Base Model for adding Permissions To Whole Screen or Partial View
    /// </summary>
    public class BaseViewModel
    {

        /// <summary>
        /// Expressions start as empty strings rather than null, so the evaluator gets a string even
        /// when a view never sets them.
        /// </summary>
        private string _AddExpression = "";
        private string _EditExpression = "";
        private string _DeleteExpression = "";


        /// <summary>
        /// Make Expression With Permission Code and Operator
        /// </summary>
        public string AddExpressIon { set { this._AddExpression = value; } get { return this._AddExpression; } }

        /// <summary>
        /// Make Expression With Permission Code and Operator
        /// </summary>
        public string EditExpressIon { set { this._EditExpression = value; } get { return this._EditExpression; } }

        /// <summary>
        /// Make Expression With Permission Code and Operator
        /// </summary>
        public string DeleteExpressIon { set { this._DeleteExpression = value; } get { return this._DeleteExpression; } }

        /// <summary>
        /// Evaluated on every read with no caching, so repeated reads in a view repeat the
        /// permission check.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                // The second argument is always null here; setting EditExpressIon to null passes
                // null straight through.
                return AccessRightHelper.EvaluatePermission(_EditExpression, null);
            }
        }

        public bool CanAdd
        {
            get
            {
                return AccessRightHelper.EvaluatePermission(_AddExpression, null);
            }
        }
        public bool CanDelete
        {
            get
            {
                return AccessRightHelper.EvaluatePermission(_DeleteExpression, null);
            }
        }
         
    }
}
