// Заменитель сервера ЛЭРС УЧЕТ: запрос потребления объекта учета (операция NodeConsumption).
using System;
using Rallatro.Common;
using Rallatro.Core;

namespace Rallatro.Interop
{
	internal static class NodeConsumptionRequest
	{
		internal static PropertyBag Execute(RallatroServer server, PropertyBag request)
		{
			throw new NotImplementedException();
		}
	}
}
