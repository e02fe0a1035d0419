using WFM.Data.ViewModels;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>The permissions of a user, asked with permission expressions (see AccessRightHelper.EvaluatePermission).</summary>
    public class UserAccessPermissions
    {
        private readonly WFMUser m_User;

        /// <param name="user">The user; null for the logged-in user.</param>
        public UserAccessPermissions(WFMUser user)
        {
            // Null is kept as is and passed on unchanged to every evaluation.
            m_User = user;
        }

        /// <summary>True when the user holds what the expression asks for; an empty expression asks nothing.</summary>
        public bool HasPermission(string permissionExpression)
        {
            // Each call evaluates the expression again, so the result is never cached here.
            return AccessRightHelper.EvaluatePermission(permissionExpression, m_User);
        }
    }
}
