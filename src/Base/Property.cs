/*
 * Key/value pair, both typed object, filled by constructor or directly.
 */
namespace LorsaTix.Base
{
	public class Property
	{
		public object key;

		public object value;

		public Property(object key, object value)
		{
			this.key = key;
			this.value = value;
		}

		public Property()
		{
		}
	}
}
