// Заменитель DevExpress.Data, DevExpress.Utils и DevExpress.Web.Data: общие перечисления.
namespace DevExpress.Data
{
	/// <summary>Направление сортировки колонки.</summary>
	public enum ColumnSortOrder
	{
		None,
		Ascending,
		Descending
	}

	/// <summary>Тип значений колонки: Bound — из источника данных, иначе несвязанная колонка данного типа.</summary>
	public enum UnboundColumnType
	{
		Bound,
		String
	}
}

namespace DevExpress.Utils
{
	/// <summary>Логическое значение с вариантом «по умолчанию».</summary>
	public enum DefaultBoolean
	{
		Default,
		True,
		False
	}
}

namespace DevExpress.Web.Data
{
	// Пространство имен подключают директивы using проекта; его члены проект не вызывает.
	internal static class NamespaceHolder
	{
	}
}
