namespace Valberio.Engine.Services.Interfaces
{
	/// <summary>
	/// Default instance reads as invalid with a null message.
	/// </summary>
	public struct ValidTuple
	{
		public bool IsValid;
		public string Message;
		public ValidTuple(bool v1, string v2)
		{
			this.IsValid = v1;
			this.Message = v2;
		}
	}
}
