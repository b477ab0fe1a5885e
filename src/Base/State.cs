/*
 * Carries a result as a numeric ReturnId and a text ReturnMessage, both settable, to meet the
 * IState interface.
 */
namespace LorsaTix.Base
{
	public class State :  Dorvitec.BusinessInterface.IState
	{

		private int returnId;

		private string returnMessage;

		public int ReturnId
		{
			get
			{
				return this.returnId;
			}
			set
			{
				this.returnId = value;
			}
		}


		public string ReturnMessage
		{
			get
			{
				return this.returnMessage;
			}
			set
			{
				this.returnMessage = value;
			}
		}

	}
}
