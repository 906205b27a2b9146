/*
 * Maps one row of the UserRoleRight table, which links a role's Id to one action.
 */
using LinqToDB.Mapping;

namespace OBVENO.DataFeedsCore
{
    [Table("UserRoleRight")]
    public class UserRoleRight
    {
        private long             _userRoleId;
        private EntityAction     _action;

        #region Properties

        /// <summary>
        /// The composite key of role and action allows each action only once per role.
        /// </summary>
        [PrimaryKey(1)]
        public long UserRoleId
        {
            get { return _userRoleId; }
            set { _userRoleId = value; }
        }

        [PrimaryKey(2)]
        public EntityAction Action
        {
            get { return _action; }
            set { _action = value; }
        }

        #endregion
    }
}
