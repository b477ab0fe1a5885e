/*
 * Holds one summary row for a bill as plain get/set properties with no validation or logic, so a
 * property returns whatever value was last assigned to it. Unassigned members keep their type
 * defaults: null strings, zero Quantity, false IsPosted and DateTime.MinValue for the three dates.
 * Nothing ties the fields together. For example, IsPosted, PostedDate and UserId are set
 * independently, so a true IsPosted does not guarantee a meaningful PostedDate, and the reverse
 * also holds.
 */
using System;

namespace LorsaTix.Base
{
    #region 汇总单
    public class BillSummary
    {
        private BusinessModule businessModule;
        public BusinessModule BusinessModule
        {
            get { return businessModule; }
            set { businessModule = value; }
        }

        private string billType;
        public string BillType
        {
            get { return billType; }
            set { billType = value; }
        }

        private string billId;
        public string BillId
        {
            get { return billId; }
            set { billId = value; }
        }

        private DateTime date;
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        private string manualId;
        public string ManualId
        {
            get { return manualId; }
            set { manualId = value; }
        }

        private string customerId;
        public string CustomerId
        {
            get { return customerId; }
            set { customerId = value; }
        }

        private string customerAbbrev;
        public string CustomerAbbrev
        {
            get { return customerAbbrev; }
            set { customerAbbrev = value; }
        }

        private string warehouseId;
        public string WarehouseId
        {
            get { return warehouseId; }
            set { warehouseId = value; }
        }

        private string warehouseName;
        public string WarehouseName
        {
            get { return warehouseName; }
            set { warehouseName = value; }
        }

        private string supplyId;
        public string SupplyId
        {
            get { return supplyId; }
            set { supplyId = value; }
        }

        private string supplyAbbrev;
        public string SupplyAbbrev
        {
            get { return supplyAbbrev; }
            set { supplyAbbrev = value; }
        }

        /// <summary>
        /// Plain int with no range check, so zero and negative values are stored as given.
        /// </summary>
        private int quantity;
        public int Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }

        private bool isPosted;
        public bool IsPosted
        {
            get { return isPosted; }
            set { isPosted = value; }
        }

        private string userId;
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        /// <summary>
        /// InputDate and PostedDate are value types, so before assignment they read as
        /// DateTime.MinValue rather than null. A test for "not set" must compare against that
        /// value.
        /// </summary>
        private DateTime inputDate;
        public DateTime InputDate
        {
            get { return inputDate; }
            set { inputDate = value; }
        }

        private DateTime postedDate;
        public DateTime PostedDate
        {
            get { return postedDate; }
            set { postedDate = value; }
        }
    }
    #endregion //汇总单
}
