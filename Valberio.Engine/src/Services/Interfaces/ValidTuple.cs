/*
 * Pairs a validity flag with a message, both set together by the constructor.
 */
namespace Valberio.Engine.Services.Interfaces
{
	public struct ValidTuple
	{
		public bool IsValid;
		public string Message;
		public ValidTuple(bool isValid, string message)
		{
			this.IsValid = isValid;
			this.Message = message;
		}
	}
}
