/*
 * Holds one payment record: customer, received date, a decimal amount and a payment text, plus
 * bank account fields, currency, fund type, posting and audit fields, and two detail arrays. Every
 * property is a plain get/set. The detail arrays start empty, and everything else keeps type
 * defaults until assigned. Bank, Accounts and AccountsName are stored as the payment's own
 * strings, so a later change to a DictAccounts entry does not alter a payment that already holds
 * those values.
 */
using System;
namespace LorsaTix.Base
{
    public class Payment
    {
        #region 对象方式
        private ObjectState objectState;
        public ObjectState ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }

        /// <summary>
        /// Returns the stored reference: the caller's own array after a set, or null if null was
        /// assigned.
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
        /// The empty arrays give a new Payment zero detail lines instead of null.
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
        private string _Payment_No;
        public string Payment_No
        {
            get { return this._Payment_No; }
            set { this._Payment_No = value; }
        }

        private string _Customer_ID;
        public string Customer_ID
        {
            get { return this._Customer_ID; }
            set { this._Customer_ID = value; }
        }
        private DateTime _Received_Date;
        public DateTime Received_Date
        {
            get { return this._Received_Date; }
            set { this._Received_Date = value; }
        }

        /// <summary>
        /// Amount is a decimal with no sign check. For example, -50.00m is stored as given and
        /// keeps its two decimal places.
        /// </summary>
        private decimal _Amount;
        public decimal Amount
        {
            get { return this._Amount; }
            set { this._Amount = value; }
        }

        private string _Payment;
        /// <summary>
        /// The property is named Payment1 because C# does not let a member share the name of its
        /// enclosing type, Payment. It reads and writes _Payment.
        /// </summary>
        public string Payment1
        {
            get { return this._Payment; }
            set { this._Payment = value; }
        }

        private string _Remarks;
        public string Remarks
        {
            get { return this._Remarks; }
            set { this._Remarks = value; }
        }
        private string _Operator;
        public string Operator
        {
            get { return this._Operator; }
            set { this._Operator = value; }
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
        /// BillNo and DeliveryID are free text with no link to any other record here.
        /// </summary>
        private string _BillNo;
        public string BillNo
        {
            get { return this._BillNo; }
            set { this._BillNo = value; }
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
        private string _DeliveryID;
        public string DeliveryID
        {
            get { return this._DeliveryID; }
            set { this._DeliveryID = value; }
        }
        private string _Accounts;
        public string Accounts
        {
            get { return this._Accounts; }
            set { this._Accounts = value; }
        }
        private string _Bank;
        public string Bank
        {
            get { return this._Bank; }
            set { this._Bank = value; }
        }
        private string _AccountsName;
        public string AccountsName
        {
            get { return this._AccountsName; }
            set { this._AccountsName = value; }
        }
        /// <summary>
        /// PostedDate is DateTime.MinValue until assigned, and it is not updated when Posted
        /// changes.
        /// </summary>
        private DateTime _PostedDate;
        public DateTime PostedDate
        {
            get { return this._PostedDate; }
            set { this._PostedDate = value; }
        }
        /// <summary>
        /// Currency and FundType are strings with no list of allowed values.
        /// </summary>
        private string _Currency;
        public string Currency
        {
            get { return this._Currency; }
            set { this._Currency = value; }
        }
        private string _FundType;
        public string FundType
        {
            get { return this._FundType; }
            set { this._FundType = value; }
        }
        #endregion.      
    }
}
