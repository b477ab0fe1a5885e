/*
 * Holds the header of a record keyed by StocktakeId, with two detail arrays, a PdTimes string, the
 * user and customer, stocktake and input dates, a posting group, free-text fields and a JiZhang
 * group. Every property is a direct get and set over its own field with no checks, so the object
 * holds exactly what the caller assigns. A new instance has empty arrays, null strings, false
 * flags and DateTime.MinValue dates.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;

using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using LorsaTix.SPromoEx;
namespace LorsaTix.Base
{
    public class ShopStocktake
    {
        public ObjectState ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }
        private ObjectState objectState;

        public BillDetail3[] BillDetail3
        {
            get { return billDetail3; }
            set { billDetail3 = value; }
        }

        /// <summary>
        /// Starts empty so an instance without details enumerates with zero iterations. The setter
        /// may still replace it with null.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];

        public BillDetail2[] BillDetail2
        {
            get { return billDetail2; }
            set { billDetail2 = value; }
        }

        private BillDetail2[] billDetail2 = new BillDetail2[0];

        /// <summary>
        /// Kept as a string, so no numeric range or format is enforced here.
        /// </summary>
        public string PdTimes
        {
            get { return pdTimes; }
            set { pdTimes = value; }
        }
        private string pdTimes;


        public string StocktakeId
        {
            get { return stocktakeId; }
            set { stocktakeId = value; }
        }

        private string stocktakeId;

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

        /// <summary>
        /// StocktakeDate and InputDate are set separately. Neither defaults to the other or to the
        /// current time, and both read DateTime.MinValue until assigned.
        /// </summary>
        public DateTime StocktakeDate
        {
            get { return stocktakeDate; }
            set { stocktakeDate = value; }
        }

        private DateTime stocktakeDate;

        public DateTime InputDate
        {
            get { return inputDate; }
            set { inputDate = value; }
        }

        private DateTime inputDate;

        /// <summary>
        /// Posted is not tied to PostedUser, PostedUserName or PostedDate, and each of the four
        /// changes only when its own setter runs.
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
        /// The JiZhang flag, operator and date form a second group apart from Posted, with no rule
        /// here about which is set first.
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
