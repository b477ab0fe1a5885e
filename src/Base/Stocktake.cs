/*
 * Holds one stocktake record as a property bag. Lower-camel private fields back get/set properties
 * with no logic, and two arrays of BillDetail3 and BillDetail2 carry the detail lines. Its naming
 * differs from the other bill classes: there are WarehouseId, InputDate, PostedUser and ManualId,
 * and Type is an int. It keeps both an id and a display name for the user, warehouse and customer,
 * but never fills the names from the ids. Until set, strings are null, bools false, ints 0, dates
 * DateTime.MinValue and both arrays empty.
 */
using System;



using Dorvitec;

namespace LorsaTix.Base
{
    public class Stocktake
    {
        #region

        /// <summary>
        /// Stored and returned as is; its meaning belongs to the ObjectState type.
        /// </summary>
        private ObjectState objectState;

        /// <summary>
        /// A string rather than a number, so any counting or comparison has to be done outside this
        /// class.
        /// </summary>
        private string pdTimes;

        private string stocktakeId;

        private string userId;

        private string userName;

        private string warehouseId;

        private string warehouseName;

        /// <summary>
        /// This date and InputDate and PostedDate read DateTime.MinValue until set, which cannot be
        /// told apart from a real minimum date.
        /// </summary>
        private System.DateTime stocktakeDate;

        private System.DateTime inputDate;

        private bool posted;

        private string postedUser;

        private string postedUserName;

        private System.DateTime postedDate;

        private string manualId;

        private string remark;

        /// <summary>
        /// An int defaulting to 0; no values are named or checked here.
        /// </summary>
        private int type;

        private string customerId;

        private string customerAbbrev;

        /// <summary>
        /// Uses the underscore style, unlike the other fields in this class, and is a bool, while
        /// the receipt class types its JiZhang as JiZhangState.
        /// </summary>
        private bool _JiZhang;

        #endregion

        

        public ObjectState ObjectState
        {
            get
            {
                return this.objectState;
            }
            set
            {
                this.objectState = value;
            }
        }

        /// <summary>
        /// Returns the live array; the setter stores any reference given, null included.
        /// </summary>
        public BillDetail3[] BillDetail3
        {
            get
            {
                return this.billDetail3;
            }
            set
            {
                this.billDetail3 = value;
            }
        }

        public BillDetail2[] BillDetail2
        {
            get
            {
                return this.billDetail2;
            }
            set
            {
                this.billDetail2 = value;
            }
        }



        public string PdTimes
        {
            get
            {
                return this.pdTimes;
            }
            set
            {
                this.pdTimes = value;
            }
        }


        public string StocktakeId
        {
            get
            {
                return this.stocktakeId;
            }
            set
            {
                this.stocktakeId = value;
            }
        }


        public string UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                this.userId = value;
            }
        }


        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }


        public string WarehouseId
        {
            get
            {
                return this.warehouseId;
            }
            set
            {
                this.warehouseId = value;
            }
        }


        public string WarehouseName
        {
            get
            {
                return this.warehouseName;
            }
            set
            {
                this.warehouseName = value;
            }
        }


        public System.DateTime StocktakeDate
        {
            get
            {
                return this.stocktakeDate;
            }
            set
            {
                this.stocktakeDate = value;
            }
        }


        public System.DateTime InputDate
        {
            get
            {
                return this.inputDate;
            }
            set
            {
                this.inputDate = value;
            }
        }


        public bool Posted
        {
            get
            {
                return this.posted;
            }
            set
            {
                this.posted = value;
            }
        }


        /// <summary>
        /// Holds the posting user's id, while PostedUserName holds a separate display string;
        /// neither is set from the other.
        /// </summary>
        public string PostedUser
        {
            get
            {
                return this.postedUser;
            }
            set
            {
                this.postedUser = value;
            }
        }


        public string PostedUserName
        {
            get
            {
                return this.postedUserName;
            }
            set
            {
                this.postedUserName = value;
            }
        }


        public System.DateTime PostedDate
        {
            get
            {
                return this.postedDate;
            }
            set
            {
                this.postedDate = value;
            }
        }


        public string ManualId
        {
            get
            {
                return this.manualId;
            }
            set
            {
                this.manualId = value;
            }
        }


        public string Remark
        {
            get
            {
                return this.remark;
            }
            set
            {
                this.remark = value;
            }
        }


        public int Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }


        /// <summary>
        /// Stored apart from CustomerAbbrev; nothing keeps the two consistent.
        /// </summary>
        public string CustomerId
        {
            get
            {
                return this.customerId;
            }
            set
            {
                this.customerId = value;
            }
        }


        public string CustomerAbbrev
        {
            get
            {
                return this.customerAbbrev;
            }
            set
            {
                this.customerAbbrev = value;
            }
        }

        public bool JiZhang
        {
            get
            {
                return _JiZhang;
            }
            set
            {
                _JiZhang = value;
            }
        }

        /// <summary>
        /// Empty defaults keep loops over a new stocktake's lines from failing on null.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];
        private BillDetail2[] billDetail2 = new BillDetail2[0];
    }
}
