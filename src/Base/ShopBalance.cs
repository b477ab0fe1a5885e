/*
 * Holds the header of a record keyed by BalanceId: the user and customer it belongs to, its bill
 * and input dates, a posting group, a JiZhang group, free-text fields and two detail arrays. Every
 * property passes straight through to its own field with no checks or derived values, so keeping
 * related fields consistent is left to whoever fills the object. On construction the arrays are
 * empty, strings null, flags false and dates DateTime.MinValue.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;

using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using LorsaTix.SPromoEx;
namespace LorsaTix.Base
{
    public class ShopBalance
    {
        public ObjectState ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }
        private ObjectState objectState;

        /// <summary>
        /// The setter accepts any array, null included, so the initializer's non-null value lasts
        /// only until the first assignment.
        /// </summary>
        public BillDetail3[] BillDetail3
        {
            get { return billDetail3; }
            set { billDetail3 = value; }
        }

        /// <summary>
        /// Starting empty rather than null lets an instance built without detail rows be enumerated
        /// with zero iterations.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];

        public BillDetail2[] BillDetail2
        {
            get { return billDetail2; }
            set { billDetail2 = value; }
        }

        private BillDetail2[] billDetail2 = new BillDetail2[0];

        public string BalanceId
        {
            get { return balanceId; }
            set { balanceId = value; }
        }

        private string balanceId;

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        private string userId;

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        private string userName;

        public string CustomerId
        {
            get { return customerId; }
            set { customerId = value; }
        }

        private string customerId;

        public string CustomerAbbrev
        {
            get { return customerAbbrev; }
            set { customerAbbrev = value; }
        }

        private string customerAbbrev;

        public DateTime BalanceDate
        {
            get { return balanceDate; }
            set { balanceDate = value; }
        }

        private DateTime balanceDate;

        public DateTime InputDate
        {
            get { return inputDate; }
            set { inputDate = value; }
        }

        private DateTime inputDate;

        /// <summary>
        /// Posted, PostedUser, PostedUserName and PostedDate are separate fields. Setting Posted
        /// fills none of the others, so PostedDate stays DateTime.MinValue until it is assigned.
        /// </summary>
        public bool Posted
        {
            get { return posted; }
            set { posted = value; }
        }

        private bool posted;

        public string PostedUser
        {
            get { return postedUser; }
            set { postedUser = value; }
        }

        private string postedUser;

        public string PostedUserName
        {
            get { return postedUserName; }
            set { postedUserName = value; }
        }

        private string postedUserName;

        public DateTime PostedDate
        {
            get { return postedDate; }
            set { postedDate = value; }
        }

        private DateTime postedDate;

        public string ManualId
        {
            get { return manualId; }
            set { manualId = value; }
        }

        private string manualId;

        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }

        private string remark;



        /// <summary>
        /// The JiZhang flag, operator and date are stored apart from the Posted group. Nothing here
        /// ties one group to the other or fixes an order for setting them.
        /// </summary>
        public bool JiZhang
        {
            get { return _JiZhang; }
            set { _JiZhang = value; }
        }

        private bool _JiZhang;

        public string JiZhangOperator
        {
            get { return _JiZhangOperator; }
            set { _JiZhangOperator = value; }
        }

        private string _JiZhangOperator;

        public DateTime JiZhangDate
        {
            get { return _JiZhangDate; }
            set { _JiZhangDate = value; }
        }

        private DateTime _JiZhangDate;
    }
}
