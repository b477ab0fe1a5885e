/*
 * Describes one supplier as a data holder: contact, address, bank and grouping strings plus a
 * ShutOut bool, each behind a get/set property with no logic. Unlike the bill classes, it has no
 * detail arrays. A nested SupplyType1 enum declares three values numbered 0 to 2. Until set, every
 * string is null and ShutOut is false.
 */
using Dorvitec;

namespace LorsaTix.Base
{
    /// <summary>
    /// Has no constructor; a new instance starts with every field at its default.
    /// </summary>
    public class Supply
    {

        #region 属性信息
        /// <summary>
        /// The numbers are written out explicitly, so casting to int gives 0, 1 and 2 whatever the
        /// member order.
        /// </summary>
        public enum SupplyType1
        {
            Supply = 0,
            Service = 1,
            All = 2
        }
        /// <summary>
        /// Stored and returned unchanged; this class attaches no behaviour to it.
        /// </summary>
        private ObjectState objectState;
        /// <summary>
        /// Supply_No, Supply_Na and Supply_Abv are independent strings; nothing here derives the
        /// abbreviation or name from the number.
        /// </summary>
        private string _Supply_No;
        private string _Supply_Na;
        private string _Supply_Abv;
        private string _Address;
        /// <summary>
        /// Tele1 and Tele2 are free strings with no format check in this class.
        /// </summary>
        private string _Tele1;
        private string _Tele2;
        private string _Zipcode;
        private string _Fax;
        private string _Keyman;
        /// <summary>
        /// Stored exactly as assigned; this class checks no e-mail format.
        /// </summary>
        private string _E_mail;
        private string _Accounts;
        private string _Bank;
        private string _AccountsName;
        private string _WebAddress;
        private string _Status;
        private string _Remark;
        private string _Recipients;
        /// <summary>
        /// The only bool on the supplier; it reads false until set.
        /// </summary>
        private bool _ShutOut;
        private string _Region;
        /// <summary>
        /// The backing field is _Group, exposed as the Group property; the name needs no escaping
        /// in C#.
        /// </summary>
        private string _Group;
        private string _Province;
        private string _City;
        private string _Sort;
        #endregion

        /// <summary>
        /// Stored and returned as is, the same as on the other entity classes.
        /// </summary>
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
        public string Supply_Na
        {
            get
            {
                return this._Supply_Na;
            }
            set
            {
                this._Supply_Na = value;
            }
        }
        public string Supply_Abv
        {
            get
            {
                return this._Supply_Abv;
            }
            set
            {
                this._Supply_Abv = value;
            }
        }
        public string Address
        {
            get
            {
                return this._Address;
            }
            set
            {
                this._Address = value;
            }
        }
        public string Tele1
        {
            get
            {
                return this._Tele1;
            }
            set
            {
                this._Tele1 = value;
            }
        }
        public string Tele2
        {
            get
            {
                return this._Tele2;
            }
            set
            {
                this._Tele2 = value;
            }
        }
        public string Zipcode
        {
            get
            {
                return this._Zipcode;
            }
            set
            {
                this._Zipcode = value;
            }
        }
        public string Fax
        {
            get
            {
                return this._Fax;
            }
            set
            {
                this._Fax = value;
            }
        }
        public string Keyman
        {
            get
            {
                return this._Keyman;
            }
            set
            {
                this._Keyman = value;
            }
        }
        public string E_mail
        {
            get
            {
                return this._E_mail;
            }
            set
            {
                this._E_mail = value;
            }
        }
        /// <summary>
        /// Accounts, Bank and AccountsName are separate strings, and nothing requires them to be
        /// set together.
        /// </summary>
        public string Accounts
        {
            get
            {
                return this._Accounts;
            }
            set
            {
                this._Accounts = value;
            }
        }
        public string Bank
        {
            get
            {
                return this._Bank;
            }
            set
            {
                this._Bank = value;
            }
        }
        public string AccountsName
        {
            get
            {
                return this._AccountsName;
            }
            set
            {
                this._AccountsName = value;
            }
        }
        public string WebAddress
        {
            get
            {
                return this._WebAddress;
            }
            set
            {
                this._WebAddress = value;
            }
        }
        public string Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                this._Status = value;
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
        public string Recipients
        {
            get
            {
                return this._Recipients;
            }
            set
            {
                this._Recipients = value;
            }
        }

        public bool ShutOut
        {
            get
            {
                return this._ShutOut;
            }
            set
            {
                this._ShutOut = value;
            }
        }

        /// <summary>
        /// Region, Province and City are free strings, and this class does not check them against
        /// each other.
        /// </summary>
        public string Region
        {
            get
            {
                return this._Region;
            }
            set
            {
                this._Region = value;
            }
        }

        public string Group
        {
            get
            {
                return this._Group;
            }
            set
            {
                this._Group = value;
            }
        }

        public string Province
        {
            get
            {
                return this._Province;
            }
            set
            {
                this._Province = value;
            }
        }

        public string City
        {
            get
            {
                return this._City;
            }
            set
            {
                this._City = value;
            }
        }

        /// <summary>
        /// A free string; this class does not sort anything by it.
        /// </summary>
        public string Sort
        {
            get
            {
                return this._Sort;
            }
            set
            {
                this._Sort = value;
            }
        } 
    }
}
