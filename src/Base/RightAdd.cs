/*
 * Holds one permission entry for a user and a module. It consists of six bool flags (AddNew,
 * Modify, DeleteRec, ReadRec, Post, AddIn) plus an int ID, ParentID and Depth, the module id and
 * name, and an ObjectState. Every member is a plain get/set property with no logic, so a new entry
 * has all flags false, the ints at 0 and the strings null. The user class keeps an array of these
 * entries.
 */
namespace LorsaTix.Base
{
    public class RightAdd
    {
        /// <summary>
        /// Stored and returned unchanged; this class gives it no meaning of its own.
        /// </summary>
        private ObjectState objectState;

        private string userNo;

        private string moduleID;

        /// <summary>
        /// Like the other five flags, this bool starts false, so a freshly built entry has none of
        /// the flags set.
        /// </summary>
        private bool addNew;

        private bool modify;

        private bool deleteRec;

        private bool readRec;

        private bool post;

        private bool addIn;

        /// <summary>
        /// ID, ParentID and Depth all default to 0; nothing here checks that ParentID names an
        /// existing ID or that Depth agrees with it.
        /// </summary>
        private int iD;

        private int parentID;

        private int depth;

        private string moduleName;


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


        public string UserNo
        {
            get
            {
                return this.userNo;
            }
            set
            {
                this.userNo = value;
            }
        }


        /// <summary>
        /// Kept apart from ModuleName; setting one does not change the other.
        /// </summary>
        public string ModuleID
        {
            get
            {
                return this.moduleID;
            }
            set
            {
                this.moduleID = value;
            }
        }


        public bool AddNew
        {
            get
            {
                return this.addNew;
            }
            set
            {
                this.addNew = value;
            }
        }


        public bool Modify
        {
            get
            {
                return this.modify;
            }
            set
            {
                this.modify = value;
            }
        }


        public bool DeleteRec
        {
            get
            {
                return this.deleteRec;
            }
            set
            {
                this.deleteRec = value;
            }
        }


        public bool ReadRec
        {
            get
            {
                return this.readRec;
            }
            set
            {
                this.readRec = value;
            }
        }


        public bool Post
        {
            get
            {
                return this.post;
            }
            set
            {
                this.post = value;
            }
        }


        /// <summary>
        /// A plain flag with the same default and handling as the other five.
        /// </summary>
        public bool AddIn
        {
            get
            {
                return this.addIn;
            }
            set
            {
                this.addIn = value;
            }
        }


        public int ID
        {
            get
            {
                return this.iD;
            }
            set
            {
                this.iD = value;
            }
        }


        public int ParentID
        {
            get
            {
                return this.parentID;
            }
            set
            {
                this.parentID = value;
            }
        }


        public int Depth
        {
            get
            {
                return this.depth;
            }
            set
            {
                this.depth = value;
            }
        }


        public string ModuleName
        {
            get
            {
                return this.moduleName;
            }
            set
            {
                this.moduleName = value;
            }
        }
    }
}
