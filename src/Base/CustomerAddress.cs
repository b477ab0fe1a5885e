/*
 * Holds one address for a customer as three strings: the customer id, an address id and the
 * address text. Nothing checks them, and each is null until set.
 */
namespace LorsaTix.Base
{
    public class CustomerAddress
    {
        #region 属性 
        private string _Customer_ID;
        public string Customer_ID
        {
            get { return this._Customer_ID; }
            set { this._Customer_ID = value; }
        }
        private string _AddressID;
        public string AddressID
        {
            get { return this._AddressID; }
            set { this._AddressID = value; }
        }
        private string _Address;
        public string Address
        {
            get { return this._Address; }
            set { this._Address = value; }
        }
        #endregion
    }
}
