/*
 * Holds one notice record as a plain data object: record values live in private fields, and each
 * is exposed one-to-one through a get/set property, alongside two line arrays of BillDetail3 and
 * BillDetail2. No property validates, converts or derives anything, so a later read returns
 * exactly what the last caller assigned. Until set, strings are null, Posted is false and the
 * DateTime fields hold DateTime.MinValue, while both detail arrays start as zero-length arrays.
 * The display strings Supply_Abv, Warehouse_Na, UserName and PostedUserName sit in their own
 * fields, and nothing in the class fills them from Supply_No, Warehouse_No, Operator or PostUser.
 */
using System;

namespace LorsaTix.Base
{
    /// <summary>
    /// Has no constructor, so a new instance carries only the field defaults and the two empty
    /// detail arrays.
    /// </summary>
    public class PuReNotice
    {


        /// <summary>
        /// The ObjectState type is declared outside these files; this class only stores and returns
        /// it.
        /// </summary>
        private ObjectState objectState;

        /// <summary>
        /// Filled by whoever loads the record; the class never computes it from Supply_No, so the
        /// two can disagree if only one is set.
        /// </summary>
        private string supply_Abv;

        private string warehouse_Na;

        private string userName;

        private string postedUserName;

        #region 属性信息

        private string _PuReNoticeID;
        private string _Warehouse_No;
        /// <summary>
        /// A DateTime that is never assigned reads back as DateTime.MinValue, not null, so callers
        /// cannot tell an unset date from that minimum value.
        /// </summary>
        private System.DateTime _Esti_Date;
        private string _Operator;
        private string _Remark;
        private string _Purchase_ID;
        private string _pureturnID;
        private bool _Posted;
        private string _PostUser;
        private System.DateTime _PostedDate;
        /// <summary>
        /// Held as a string, not a DateTime, so any date formatting or parsing happens outside this
        /// class.
        /// </summary>
        private string _Modi_Date;
        private string _Manual_ID;
        private string _Supply_No;
        private System.DateTime _Input_Date;
        private string _ReceiptMode;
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
        /// The getter hands out the stored array reference itself, so changing an element through
        /// it changes this object's lines.
        /// </summary>
        public BillDetail3[] BillDetail3
        {
            get
            {
                return this.billDetail3;
            }
            // Any array is accepted, including null, which would replace the empty default and
            // make later Length reads throw.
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



        public string Supply_Abv
        {
            get
            {
                return this.supply_Abv;
            }
            set
            {
                this.supply_Abv = value;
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

        public string PuReNoticeID
        {
            get
            {
                return this._PuReNoticeID;
            }
            set
            {
                this._PuReNoticeID = value;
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
        public System.DateTime Esti_Date
        {
            get
            {
                return this._Esti_Date;
            }
            set
            {
                this._Esti_Date = value;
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
        public string Purchase_ID
        {
            get
            {
                return this._Purchase_ID;
            }
            set
            {
                this._Purchase_ID = value;
            }
        }
        /// <summary>
        /// The backing field is lower-cased (_pureturnID) while the property is PureturnID; both
        /// refer to the same value.
        /// </summary>
        public string PureturnID
        {
            get
            {
                return this._pureturnID;
            }
            set
            {
                this._pureturnID = value;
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
        public string Modi_Date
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
        public string Supply_No
        {
            get
            {
                return this._Supply_No;
            }
            set
            {
                this._Supply_No = value;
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
        public string ReceiptMode
        {
            get
            {
                return this._ReceiptMode;
            }
            set
            {
                this._ReceiptMode = value;
            }
        }
        #endregion

        /// <summary>
        /// Initialised to zero-length arrays so that code looping over a fresh instance finds no
        /// lines instead of a null reference.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];
        private BillDetail2[] billDetail2 = new BillDetail2[0];
    }
}
