/*
 * Reads the product version, build number and install folder from one fixed HKLM registry key, and
 * checks whether a named component subkey exists under it. Each getter opens the key through
 * OpenRegKey and disposes it after reading. Getters throw FileNotFoundException when the key or
 * value is missing or has the wrong registry type, and ArgumentException when the value is blank
 * or not positive. IsComponentInstalled reports false on any failure instead of throwing.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Rallatro.Utils
{
	/// <summary>
	/// Информация о версии.
	/// </summary>
	public static class SystemVersion
	{
		/// <summary>
		/// Возвращает номер версии.
		/// </summary>
		public static string GetVersion()		
		{
			using( RegistryKey key = OpenRegKey() )
			{
				object keyValue = key.GetValue("Version");

                // A Version stored as another registry type, such as a DWORD, is treated the same
                // as a missing one.
                if ((keyValue == null) || (keyValue.GetType() != typeof(string)))
                {
					throw new FileNotFoundException("Не удалось определить версию установленного продукта.");
				}

                if (((string)keyValue).Trim().Length == 0)
				{
					throw new ArgumentException("Версия продукта задана неверно.");
				}

				return (string)keyValue;
			}
		}

		/// <summary>
		/// Возвращает номер сборки.
		/// </summary>
		public static int GetBuildNumber()
		{
			using( RegistryKey key = OpenRegKey() )
			{
				object keyValue = key.GetValue("Build");

                if ((keyValue == null) || (keyValue.GetType() != typeof(int)))
                {
					throw new FileNotFoundException("Не удалось определить номер сборки установленного продукта.");
				}

				// Build must be a DWORD greater than zero, so 0 or a negative value is rejected.
				if ((int)keyValue <= 0)
				{
					throw new ArgumentException("Номер сборки продукта задан неверно.");
				}

				return (int)keyValue;
			}
		}

		/// <summary>
		/// Возвращает папку установки продукта.
		/// </summary>
		public static string GetRootDirectory()
		{
			using( RegistryKey key = OpenRegKey() )
			{
				object keyValue = key.GetValue("RootDirectory");

                if ((keyValue == null) || (keyValue.GetType() != typeof(string)))
				{
					throw new FileNotFoundException("Не удалось определить папку установки продукта.");
				}

				if (((string)keyValue).Trim().Length == 0)
				{
					throw new ArgumentException("Папка установки продукта задана неверно.");
				}

				return (string)keyValue;
			}
		}

		public static bool IsComponentInstalled( string componentName )
		{
			try
			{
				using( RegistryKey key = OpenRegKey() )
				{
					// Path.Combine builds the relative subkey path Components\<componentName>.
					using( RegistryKey componentRegKey = key.OpenSubKey(Path.Combine("Components", componentName)) )
					{
						if ( componentRegKey == null )
							return false;
					}
				}
				return true;
			}
			catch( Exception )
			{
				// Any exception, including a missing product key from OpenRegKey, gives false
				// instead of propagating.
				return false;
			}
		}

		private static RegistryKey OpenRegKey()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RALLATRO\RALLATRO_UCHET");
            
			if (key == null)
			{
				throw new FileNotFoundException("Не найдена информация об установленном продукте.");
			}

			return key;
		}

	}
}
