/*
 * Keeps one bank account entry as four strings: an ID, the bank, the account and its account name.
 * Payment carries Bank, Accounts and AccountsName under the same names as its own strings, with no
 * reference back to an entry here.
 */
namespace LorsaTix.Base
{
    public class DictAccounts
    {
        #region 属性 
        private string _ID;
        public string ID
        {
            get { return this._ID; }
            set { this._ID = value; }
        }
        private string _Bank;
        public string Bank
        {
            get { return this._Bank; }
            set { this._Bank = value; }
        }
        private string _Accounts;
        public string Accounts
        {
            get { return this._Accounts; }
            set { this._Accounts = value; }
        }
        private string _AccountsName;
        public string AccountsName
        {
            get { return this._AccountsName; }
            set { this._AccountsName = value; }
        }
        #endregion
    }
}
