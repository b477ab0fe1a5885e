/*
 * Holds a short summary of one bill: its type as a string, its id, a manual id, a delivery id and
 * abbreviation, a bill date and a remark. It has no detail arrays or posting fields, and each
 * property simply reads and writes its own field.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using LorsaTix.SPromoEx;

namespace LorsaTix.Base
{
	public class UnfinishedData
    {
        public ObjectState ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }
        private ObjectState objectState;
		
		/// <summary>
		/// Stored as free text; no list of allowed bill types is checked.
		/// </summary>
		public string BillType
		{
			get { return billType; } 
			set { billType = value; }
		}

		private string billType;
		
		public string BillId
		{
			get { return billId; } 
			set { billId = value; }
		}

		private string billId;
		
		public string ManualId
		{
			get { return manualId; } 
			set { manualId = value; }
		}

		private string manualId;
		
		public string DeliveryId
		{
			get { return deliveryId; } 
			set { deliveryId = value; }
		}

		private string deliveryId;
		
		public string DeliveryAbbrev
		{
			get { return deliveryAbbrev; } 
			set { deliveryAbbrev = value; }
		}

		private string deliveryAbbrev;
		
		public DateTime BillDate
		{
			get { return billDate; } 
			set { billDate = value; }
		}

		private DateTime billDate;
		
		public string Remark
		{
			get { return remark; } 
			set { remark = value; }
		}

		private string remark;
	}
}
