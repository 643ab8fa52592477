// Заменитель фреймворка Rallatro, пространство имен Rallatro.Utils: вспомогательные функции
// (описания перечислений, форматирование, естественная сортировка, имена файлов, разбор исключений).
// Тип SystemVersion этого пространства имен входит в веб-интерфейс и здесь не объявляется.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Rallatro.Utils
{
	public static class EnumUtils
	{
		/// <summary>Описание значения перечисления из атрибута Description любого из его имен; если его нет — имя значения.</summary>
		public static string GetDescription(this Enum value)
		{
			var attribute = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
				.Where(f => Equals(f.GetValue(null), value))
				.Select(f => (DescriptionAttribute)Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute)))
				.FirstOrDefault(a => a != null);
			return attribute == null ? value.ToString() : attribute.Description;
		}
	}

	public static class FormatUtils
	{
		/// <summary>Время работы (в минутах) в виде "часы:минуты".</summary>
		public static string FormatWorkTime(double minutes)
		{
			var total = (long)Math.Round(minutes);
			return string.Format("{0}:{1:00}", total / 60, Math.Abs(total % 60));
		}
	}

	public static class SortUtils
	{
		/// <summary>Сравнение строк с учетом чисел в них: "Дом 2" меньше "Дом 10".</summary>
		public static int NaturalCompareStrings(string x, string y)
		{
			if (x == null || y == null)
				return x == null ? (y == null ? 0 : -1) : 1;
			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
				{
					int si = i, sj = j;
					while (i < x.Length && char.IsDigit(x[i])) i++;
					while (j < y.Length && char.IsDigit(y[j])) j++;
					string a = x.Substring(si, i - si).TrimStart('0'), b = y.Substring(sj, j - sj).TrimStart('0');
					int result = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
					if (result != 0)
						return result;
				}
				else
				{
					int result = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
					if (result != 0)
						return result;
					i++;
					j++;
				}
			}
			return (x.Length - i).CompareTo(y.Length - j);
		}
	}

	public static class FileUtils
	{
		/// <summary>Убирает из имени файла символы, недопустимые в именах файлов Windows.</summary>
		public static string RemoveInvalidFileNameCharacters(string fileName)
		{
			return new string(fileName.Where(c => c >= ' ' && "<>:\"/\\|?*".IndexOf(c) < 0).ToArray());
		}
	}

	public static class ArrayUtils
	{
		/// <summary>Элементы коллекции через разделитель.</summary>
		public static string JoinToString(IEnumerable items, string separator)
		{
			return string.Join(separator, items.Cast<object>());
		}
	}

	public static class ExceptionUtils
	{
		/// <summary>Полный текст исключения с вложенными исключениями, данными и стеком вызовов.</summary>
		public static string Dump(Exception exception)
		{
			var result = new StringBuilder();
			for (int level = 0; exception != null; level++, exception = exception.InnerException)
			{
				if (level > 0)
					result.AppendLine("--- Вложенное исключение ---");
				result.AppendFormat("{0}: {1}\r\n", exception.GetType().FullName, exception.Message);
				foreach (DictionaryEntry entry in exception.Data)
					result.AppendFormat("{0} = {1}\r\n", entry.Key, entry.Value);
				result.AppendLine(exception.StackTrace);
			}
			return result.ToString();
		}
	}
}
