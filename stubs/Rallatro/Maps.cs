// Заменитель сервера ЛЭРС УЧЕТ: мнемосхемы (операция GetMap).
using System;
using Rallatro.Common;
using Rallatro.Core;

namespace Rallatro.Interop
{
	internal static class MapRequest
	{
		internal static PropertyBag Execute(RallatroServer server, PropertyBag request)
		{
			throw new NotImplementedException();
		}
	}
}
