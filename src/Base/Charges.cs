/*
 * Holds one charge record: the customer charged, the date, an item text and a decimal amount, plus
 * posting fields, audit fields and two arrays of detail lines. Every property is a plain get/set
 * with no validation, so amounts of any sign and null strings are accepted. The detail arrays
 * start empty, and all other members keep type defaults until assigned. The class shares its
 * object-state, detail-array and display-name layout with Carton and Payment only by member names.
 * It declares no base type or interface.
 */
using System;
namespace LorsaTix.Base
{
    public class Charges
    {
        #region 对象方式
        private ObjectState objectState;
        public ObjectState ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }

        /// <summary>
        /// The getter returns exactly what was last set, including null. The array is shared with
        /// the caller, not copied.
        /// </summary>
        public BillDetail3[] BillDetail3
        {
            get { return this.billDetail3; }
            set { this.billDetail3 = value; }
        }

        public BillDetail2[] BillDetail2
        {
            get { return this.billDetail2; }
            set { this.billDetail2 = value; }
        }

        /// <summary>
        /// Both arrays default to empty arrays, not null.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];
        private BillDetail2[] billDetail2 = new BillDetail2[0];
        #endregion
        #region 显示列
        private string abbrev;
        public string Abbrev
        {
            get { return this.abbrev; }
            set { this.abbrev = value; }
        }

        private string userName;
        public string UserName
        {
            get { return this.userName; }
            set { this.userName = value; }
        }
        private string postedUserName;
        public string PostedUserName
        {
            get { return this.postedUserName; }
            set { this.postedUserName = value; }
        }
        //属性
        private string _Charge_No;
        public string Charge_No
        {
            get { return this._Charge_No; }
            set { this._Charge_No = value; }
        }

        private string _Customer_ID;
        public string Customer_ID
        {
            get { return this._Customer_ID; }
            set { this._Customer_ID = value; }
        }
        private DateTime _Charge_Date;
        public DateTime Charge_Date
        {
            get { return this._Charge_Date; }
            set { this._Charge_Date = value; }
        }

        private string _Item;
        public string Item
        {
            get { return this._Item; }
            set { this._Item = value; }
        }

        /// <summary>
        /// Decimal keeps exact base-ten values, so amounts such as 0.1m + 0.2m sum to exactly 0.3m.
        /// No sign or scale is enforced.
        /// </summary>
        private decimal _Amount;
        public decimal Amount
        {
            get { return this._Amount; }
            set { this._Amount = value; }
        }

        private string _Remarks;
        public string Remarks
        {
            get { return this._Remarks; }
            set { this._Remarks = value; }
        }

        private bool _Posted;
        public bool Posted
        {
            get { return this._Posted; }
            set { this._Posted = value; }
        }
        private string _PostUser;
        public string PostUser
        {
            get { return this._PostUser; }
            set { this._PostUser = value; }
        }
        /// <summary>
        /// Reads DateTime.MinValue until assigned. Setting it does not change Posted, and setting
        /// Posted does not change it.
        /// </summary>
        private DateTime _PostedDate;
        public DateTime PostedDate
        {
            get { return this._PostedDate; }
            set { this._PostedDate = value; }
        }
        private DateTime _Input_Date;
        public DateTime Input_Date
        {
            get { return this._Input_Date; }
            set { this._Input_Date = value; }
        }

        private string _Manual_ID;
        public string Manual_ID
        {
            get { return this._Manual_ID; }
            set { this._Manual_ID = value; }
        }
        private DateTime _Modi_Date;
        public DateTime Modi_Date
        {
            get { return this._Modi_Date; }
            set { this._Modi_Date = value; }
        }
        private string _Operator;
        public string Operator
        {
            get { return this._Operator; }
            set { this._Operator = value; }
        }
        #endregion.     
    }
}
