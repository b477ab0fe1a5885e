/*
 * Holds one sales clerk's record for the ISalesMan contract; each private field sits above the
 * property that returns it and stores new values unchanged, and the closing ShutOut auto-property
 * behaves the same way. No constructor, validation or derived value exists, so a new instance has
 * null strings, false for Marriage and ShutOut, and DateTime.MinValue for WorkDate and BirthDate.
 * ObjectState holds only what a caller sets.
 */
using System;
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
    /// <summary>
    /// 营业员
    /// </summary>
    public class SalesMan : ISalesMan
    {
        /// <summary>
        /// Other setters leave this field alone, so edits do not mark the object in any way.
        /// </summary>
        private ObjectState objectState;

        /// <summary>
        /// 对象状态
        /// </summary>
        public ObjectState ObjectState
        {
            get
            {
                return objectState;
            }
            set
            {
                objectState = value;
            }
        }

        /// <summary>
        /// SalesManId is stored without trimming or uniqueness checks; Customer.SaleMan holds a
        /// string, but nothing here connects the two.
        /// </summary>
        private String salesManId;

        /// <summary>
        /// 营业员编号
        /// </summary>
        public String SalesManId
        {
            get
            {
                return salesManId;
            }
            set
            {
                salesManId = value;
            }
        }

        private String salesManName;

        /// <summary>
        /// 营业员名称
        /// </summary>
        public String SalesManName
        {
            get
            {
                return salesManName;
            }
            set
            {
                salesManName = value;
            }
        }

        private String sex;

        /// <summary>
        /// 性别
        /// </summary>
        public String Sex
        {
            get
            {
                return sex;
            }
            set
            {
                sex = value;
            }
        }

        /// <summary>
        /// WorkDate and BirthDate are independent; a WorkDate earlier than BirthDate is kept as
        /// given, and an unset date reads DateTime.MinValue.
        /// </summary>
        private DateTime workDate;

        /// <summary>
        /// 入职日期
        /// </summary>
        public DateTime WorkDate
        {
            get
            {
                return workDate;
            }
            set
            {
                workDate = value;
            }
        }

        private DateTime birthDate;

        /// <summary>
        /// 出生日期
        /// </summary>
        public DateTime BirthDate
        {
            get
            {
                return birthDate;
            }
            set
            {
                birthDate = value;
            }
        }

        /// <summary>
        /// CustomerId ties the clerk to a trading unit only by value; no Customer instance is
        /// referenced.
        /// </summary>
        private String customerId;

        /// <summary>
        /// 往来单位编号
        /// </summary>
        public String CustomerId
        {
            get
            {
                return customerId;
            }
            set
            {
                customerId = value;
            }
        }

        /// <summary>
        /// EnglishName is separate from SalesManName and is not generated from it.
        /// </summary>
        private String englishName;

        /// <summary>
        /// English Name
        /// </summary>
        public String EnglishName
        {
            get
            {
                return englishName;
            }
            set
            {
                englishName = value;
            }
        }

        private String nativePlace;

        /// <summary>
        /// 籍贯
        /// </summary>
        public String NativePlace
        {
            get
            {
                return nativePlace;
            }
            set
            {
                nativePlace = value;
            }
        }

        private String people;

        /// <summary>
        /// 民族
        /// </summary>
        public String People
        {
            get
            {
                return people;
            }
            set
            {
                people = value;
            }
        }

        /// <summary>
        /// Marriage is a Boolean, so it has only two states and reads false on a new instance; it
        /// cannot express an unknown status the way a null string can.
        /// </summary>
        private Boolean marriage;

        /// <summary>
        /// 婚姻状况
        /// </summary>
        public Boolean Marriage
        {
            get
            {
                return marriage;
            }
            set
            {
                marriage = value;
            }
        }

        /// <summary>
        /// IdCard is a raw string with no length or checksum test.
        /// </summary>
        private String idCard;

        /// <summary>
        /// 身份证号码
        /// </summary>
        public String IdCard
        {
            get
            {
                return idCard;
            }
            set
            {
                idCard = value;
            }
        }

        private String learning;

        /// <summary>
        /// 学历
        /// </summary>
        public String Learning
        {
            get
            {
                return learning;
            }
            set
            {
                learning = value;
            }
        }

        private String speciality;

        /// <summary>
        /// Speciality, like Learning and Accomplished, is free text with no list of allowed values.
        /// </summary>
        public String Speciality
        {
            get
            {
                return speciality;
            }
            set
            {
                speciality = value;
            }
        }

        private String accomplished;

        /// <summary>
        /// 职称
        /// </summary>
        public String Accomplished
        {
            get
            {
                return accomplished;
            }
            set
            {
                accomplished = value;
            }
        }

        /// <summary>
        /// Tel1 and Tel2 are two unrelated strings; neither is copied into the other.
        /// </summary>
        private String tel1;

        /// <summary>
        /// 电话1
        /// </summary>
        public String Tel1
        {
            get
            {
                return tel1;
            }
            set
            {
                tel1 = value;
            }
        }

        private String tel2;

        /// <summary>
        /// 电话
        /// </summary>
        public String Tel2
        {
            get
            {
                return tel2;
            }
            set
            {
                tel2 = value;
            }
        }

        private String address;

        /// <summary>
        /// 地址
        /// </summary>
        public String Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }

        private String department;

        /// <summary>
        /// 所属部门
        /// </summary>
        public String Department
        {
            get
            {
                return department;
            }
            set
            {
                department = value;
            }
        }

        /// <summary>
        /// Type and Department are free strings with no allowed set enforced here.
        /// </summary>
        private String type;

        /// <summary>
        /// 合同类型
        /// </summary>
        public String Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Status is a string that is not linked to the Boolean ShutOut auto-property below, so a
        /// clerk can have any Status text whether ShutOut is true or false.
        /// </summary>
        private String status;

        /// <summary>
        /// 人员状态
        /// </summary>
        public String Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Remark keeps any text, including null.
        /// </summary>
        private String remark;

        /// <summary>
        /// 备注
        /// </summary>
        public String Remark
        {
            get
            {
                return remark;
            }
            set
            {
                remark = value;
            }
        }

        /// <summary>
        /// 是否已经销户了
        /// </summary>
        public Boolean ShutOut { get; set; }
    }
}
