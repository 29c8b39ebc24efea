/*
 * Holds a string key beside an ICAEXReference; both stay null until assigned.
 */
using Valberio.Engine.Services.Interfaces;

namespace Valberio.Engine.Services
{
	public struct KeyReferenceTuple
	{
		public string Key;

		public ICAEXReference Reference;
	}
}
