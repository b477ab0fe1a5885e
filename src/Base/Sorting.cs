/*
 * Carries one sorting record as a plain data object. Private fields back get/set properties
 * one-to-one with no validation, and two arrays of BillDetail3 and BillDetail2 carry the detail
 * lines. Alongside the usual posting fields (Posted, PostUser, PostedDate), it holds an order id,
 * a customer id, an address id and five bools: Flag, DP_Flag, CP_Flag, OD_Flag and Exchange. The
 * display strings Warehouse_Na, Abbrev, UserName and PostedUserName have their own fields and are
 * never filled from the codes here. Until set, strings are null, bools false, dates
 * DateTime.MinValue and both arrays empty.
 */
using System;

namespace LorsaTix.Base
{
    /// <summary>
    /// Has no constructor; a new instance has only field defaults and the two empty arrays.
    /// </summary>
    public class Sorting
    {
        
        /// <summary>
        /// Stored and returned unchanged; its meaning lies with the ObjectState type.
        /// </summary>
        private ObjectState objectState;

        private string warehouse_Na;

        /// <summary>
        /// A display string kept apart from Customer_id; nothing here derives one from the other.
        /// </summary>
        private string abbrev;

        private string userName;

        private string postedUserName;
        #region 属性信息
        private string _SortingID;
        private string _Warehouse_No;
        /// <summary>
        /// Spelled with a lower-case "id", unlike Customer_ID on the receipt class, so code that
        /// maps fields by name must use this exact spelling.
        /// </summary>
        private string _Customer_id;
        private string _OrderID;
        private System.DateTime _Sorting_Date;
        private string _Operator;
        /// <summary>
        /// A plain bool with no rule attached here; it reads false until set.
        /// </summary>
        private bool _Flag;
        private string _Remark;
        private bool _Posted;
        private string _PostUser;
        private System.DateTime _PostedDate;
        private System.DateTime _Modi_Date;
        private System.DateTime _Input_Date;
        private string _Manual_ID;
        /// <summary>
        /// A string here, while the receipt class stores its Type as a short and the stocktake
        /// class as an int.
        /// </summary>
        private string _Type;
        /// <summary>
        /// DP_Flag, CP_Flag and OD_Flag are separate bools, and the class does not make them
        /// exclusive, so any mix of them can be true at once.
        /// </summary>
        private bool _DP_Flag;
        private bool _CP_Flag;
        private bool _OD_Flag;
        private string _AddressID;
        /// <summary>
        /// Starts false; nothing in this class links it to Type or the other flags.
        /// </summary>
        private bool _Exchange;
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
        /// Returns the stored reference, so element changes through it affect this record.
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

        /// <summary>
        /// The setter accepts null, which would replace the empty default array.
        /// </summary>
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




        public string Warehouse_Na
        {
            get
            {
                return this.warehouse_Na;
            }
            set
            {
                this.warehouse_Na = value;
            }
        }


        public string Abbrev
        {
            get
            {
                return this.abbrev;
            }
            set
            {
                this.abbrev = value;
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

        #region 属性列表
        public string SortingID
        {
            get
            {
                return this._SortingID;
            }
            set
            {
                this._SortingID = value;
            }
        }
        public string Warehouse_No
        {
            get
            {
                return this._Warehouse_No;
            }
            set
            {
                this._Warehouse_No = value;
            }
        }
        public string Customer_id
        {
            get
            {
                return this._Customer_id;
            }
            set
            {
                this._Customer_id = value;
            }
        }
        public string OrderID
        {
            get
            {
                return this._OrderID;
            }
            set
            {
                this._OrderID = value;
            }
        }
        /// <summary>
        /// Reads DateTime.MinValue until assigned, the same as Modi_Date, Input_Date and
        /// PostedDate.
        /// </summary>
        public System.DateTime Sorting_Date
        {
            get
            {
                return this._Sorting_Date;
            }
            set
            {
                this._Sorting_Date = value;
            }
        }
        public string Operator
        {
            get
            {
                return this._Operator;
            }
            set
            {
                this._Operator = value;
            }
        }
        public bool Flag
        {
            get
            {
                return this._Flag;
            }
            set
            {
                this._Flag = value;
            }
        }
        public string Remark
        {
            get
            {
                return this._Remark;
            }
            set
            {
                this._Remark = value;
            }
        }
        public bool Posted
        {
            get
            {
                return this._Posted;
            }
            set
            {
                this._Posted = value;
            }
        }
        public string PostUser
        {
            get
            {
                return this._PostUser;
            }
            set
            {
                this._PostUser = value;
            }
        }
        public System.DateTime PostedDate
        {
            get
            {
                return this._PostedDate;
            }
            set
            {
                this._PostedDate = value;
            }
        }
        public System.DateTime Modi_Date
        {
            get
            {
                return this._Modi_Date;
            }
            set
            {
                this._Modi_Date = value;
            }
        }
        public System.DateTime Input_Date
        {
            get
            {
                return this._Input_Date;
            }
            set
            {
                this._Input_Date = value;
            }
        }
        public string Manual_ID
        {
            get
            {
                return this._Manual_ID;
            }
            set
            {
                this._Manual_ID = value;
            }
        }
        /// <summary>
        /// Free text; no set of allowed values is enforced.
        /// </summary>
        public string Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                this._Type = value;
            }
        }
        public bool DP_Flag
        {
            get
            {
                return this._DP_Flag;
            }
            set
            {
                this._DP_Flag = value;
            }
        }
        public bool CP_Flag
        {
            get
            {
                return this._CP_Flag;
            }
            set
            {
                this._CP_Flag = value;
            }
        }
        public bool OD_Flag
        {
            get
            {
                return this._OD_Flag;
            }
            set
            {
                this._OD_Flag = value;
            }
        }
        /// <summary>
        /// The getter and setter use the backing field without the "this." prefix; this works the
        /// same as the other properties.
        /// </summary>
        public string AddressID
        {
            get
            {
                return _AddressID;
            }
            set
            {
                _AddressID = value;
            }
        }

        public bool Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                _Exchange = value;
            }
        }
        #endregion

        /// <summary>
        /// Zero-length defaults mean a new sorting record has no lines rather than a null array.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];
        private BillDetail2[] billDetail2 = new BillDetail2[0];
    }
}
