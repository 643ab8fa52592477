using System;
using System.Text;
using System.Diagnostics;

using Rallatro.Core;
using Rallatro.Poll;
using Rallatro.Diag;
using DevExpress.XtraPrinting;

namespace Rallatro.Web
{
	/// <summary>
	/// Предоставляет информацию о текущих запущенных процессах операционной системы.
	/// </summary>
	internal class SystemInfo
	{
		/// <summary>
		/// Идентификатор класса для логгирования ошибок/предупреждений.
		/// </summary>
		private static readonly string CLASS_NAME = typeof(SystemInfo).FullName;

		/// <summary>
		/// Возвращает информацию о нативной системе.
		/// </summary>
		/// <param name="lpSystemInfo"></param>
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		private static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

		/// <summary>
		/// Возвращает целочисленный ИД процессора.
		/// </summary>
		private enum PROCESSOR_ARCHITECTURE : int
		{
			/// <summary>
			/// These are the Windows PROCESSOR_ARCHITECTURE codes. Any other value formats as its
			/// number in GetOsInfo.
			/// </summary>
			x86 = 0,
			IA64 = 6,
			x64 = 9
		}

		/// <summary>
		/// Содержит информацию о системе.
		/// </summary>
		/// <remarks>http://msdn.microsoft.com/en-us/library/ms724958.aspx</remarks>
		private struct SYSTEM_INFO
		{
			/// <summary>
			/// Field order and widths must match the native SYSTEM_INFO layout, because
			/// GetNativeSystemInfo fills this struct by reference. A struct uses sequential layout
			/// by default.
			/// </summary>
			public ushort wProcessorArchitecture;
			public ushort wReserved;
			public uint dwPageSize;
			public IntPtr lpMinimumApplicationAddress;
			public IntPtr lpMaximumApplicationAddress;
			public UIntPtr dwActiveProcessorMask;
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public ushort wProcessorLevel;
			public ushort wProcessorRevision;
		};

		/// <summary>
		/// Получает информацию обо всех загруженных сборках приложения.
		/// </summary>
		/// <returns>Информация о сборках.</returns>
		internal static string GetAssembliesInfo()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			System.Reflection.Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (System.Reflection.Assembly assembly in loadedAssemblies)
			{
				// Each assembly is handled separately, so one failure adds an error line instead
				// of losing the rest.
				try
				{
					System.Collections.Specialized.NameValueCollection attribs = AssemblyAttribs(assembly);
					// The lowercase keys still match "Version", "BuildDate" and "CodeBase",
					// because NameValueCollection compares keys case-insensitively by default.
					sb.AppendLine(string.Format("{0}, {1}, {2}, {3}", 
						assembly.GetName().Name, attribs["version"], attribs["builddate"], attribs["codebase"]));
				}
				catch (Exception ex)
				{
					sb.AppendLine(string.Format("{0} <Не удалось получить дополнительную информацию о сборке: {1}>",
						assembly.GetName().Name, ex.Message));
				}
			}

			// Removes the newline left by the last AppendLine.
			return sb.ToString().TrimEnd(new char[] { '\r', '\n' });
		}

		/// <summary>
		/// Получает с сборки полный список значений указанных атрибутов.
		/// </summary>
		/// <param name="assembly">Проверяемая сборка.</param>
		/// <returns> Коллекция с информацией о версии сборки.</returns>
		private static System.Collections.Specialized.NameValueCollection AssemblyAttribs(
			System.Reflection.Assembly assembly)
		{
			System.Collections.Specialized.NameValueCollection info =
				new System.Collections.Specialized.NameValueCollection();

			try
			{
				string strAttributeType = null;
				string strAttributeName = null;
                string strAttributeValue = null;
                // Takes the short attribute name from the type name, e.g.
                // "System.Reflection.AssemblyTitleAttribute" gives "Title" and
                // "System.CLSCompliantAttribute" gives "CLSCompliant".
                System.Text.RegularExpressions.Regex attributeNameRegex = new System.Text.RegularExpressions.Regex(@"(\.Assembly|\.)(?<Name>[^.]*)Attribute$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
     
				foreach (object attribute in assembly.GetCustomAttributes(false))
				{
					strAttributeType = attribute.GetType().ToString();
					strAttributeName = attributeNameRegex.Match(strAttributeType).Groups["Name"].ToString();
					strAttributeValue = "";
					// Matches on the full type name. Types not listed store their own type name as
					// the value.
					switch (strAttributeType)
					{
						case "System.CLSCompliantAttribute":
							strAttributeValue = ((System.CLSCompliantAttribute)attribute).IsCompliant.ToString();
							break;
						case "System.Diagnostics.DebuggableAttribute":
							strAttributeValue = ((System.Diagnostics.DebuggableAttribute)attribute).
								IsJITTrackingEnabled.ToString();
							break;
						case "System.Reflection.AssemblyCompanyAttribute":
							strAttributeValue = ((System.Reflection.AssemblyCompanyAttribute)attribute).Company
								.ToString();
							break;
						case "System.Reflection.AssemblyConfigurationAttribute":
							strAttributeValue = ((System.Reflection.AssemblyConfigurationAttribute)attribute).
								Configuration.ToString();
							break;
						case "System.Reflection.AssemblyCopyrightAttribute":
							strAttributeValue = ((System.Reflection.AssemblyCopyrightAttribute)attribute).
								Copyright.ToString();
							break;
						case "System.Reflection.AssemblyDefaultAliasAttribute":
							strAttributeValue = ((System.Reflection.AssemblyDefaultAliasAttribute)attribute).
								DefaultAlias.ToString();
							break;
						case "System.Reflection.AssemblyDelaySignAttribute":
							strAttributeValue = ((System.Reflection.AssemblyDelaySignAttribute)attribute).
								DelaySign.ToString();
							break;
						case "System.Reflection.AssemblyDescriptionAttribute":
							strAttributeValue = ((System.Reflection.AssemblyDescriptionAttribute)attribute).
								Description.ToString();
							break;
						case "System.Reflection.AssemblyInformationalVersionAttribute":
							strAttributeValue = ((System.Reflection.AssemblyInformationalVersionAttribute)attribute).
								InformationalVersion.ToString();
							break;
						case "System.Reflection.AssemblyKeyFileAttribute":
							strAttributeValue = ((System.Reflection.AssemblyKeyFileAttribute)attribute).
								KeyFile.ToString();
							break;
						case "System.Reflection.AssemblyProductAttribute":
							strAttributeValue = ((System.Reflection.AssemblyProductAttribute)attribute).
								Product.ToString();
							break;
						case "System.Reflection.AssemblyTrademarkAttribute":
							strAttributeValue = ((System.Reflection.AssemblyTrademarkAttribute)attribute).
								Trademark.ToString();
							break;
						case "System.Reflection.AssemblyTitleAttribute":
							strAttributeValue = ((System.Reflection.AssemblyTitleAttribute)attribute).
								Title.ToString();
							break;
						case "System.Resources.NeutralResourcesLanguageAttribute":
							strAttributeValue = ((System.Resources.NeutralResourcesLanguageAttribute)attribute).
								CultureName.ToString();
							break;
						case "System.Resources.SatelliteContractVersionAttribute":
							strAttributeValue = ((System.Resources.SatelliteContractVersionAttribute)attribute).
								Version.ToString();
							break;
						case "System.Runtime.InteropServices.ComCompatibleVersionAttribute":
							System.Runtime.InteropServices.ComCompatibleVersionAttribute cca = null;
							cca = (System.Runtime.InteropServices.ComCompatibleVersionAttribute)attribute;
							strAttributeValue = cca.MajorVersion.ToString() + "." +
								cca.MinorVersion.ToString() + "." +
								cca.BuildNumber.ToString() + "." +
								cca.RevisionNumber.ToString();
							break;
						case "System.Runtime.InteropServices.ComVisibleAttribute":
							strAttributeValue = ((System.Runtime.InteropServices.ComVisibleAttribute)attribute).
								Value.ToString();
							break;
						case "System.Runtime.InteropServices.GuidAttribute":
							strAttributeValue = ((System.Runtime.InteropServices.GuidAttribute)attribute).
								Value.ToString();
							break;
						case "System.Runtime.InteropServices.TypeLibVersionAttribute":
							System.Runtime.InteropServices.TypeLibVersionAttribute tlva = null;
							tlva = (System.Runtime.InteropServices.TypeLibVersionAttribute)attribute;
							strAttributeValue = tlva.MajorVersion + "." + tlva.MinorVersion;
							break;
						case "System.Security.AllowPartiallyTrustedCallersAttribute":
							strAttributeValue = "(Present)";
							break;
						default:
							strAttributeValue = strAttributeType;
							break;
					}

					// Once a name holds a non-empty value, later attributes with the same short
					// name are not added.
					if (info[strAttributeName] == null || info[strAttributeName] == "")
						info.Add(strAttributeName, strAttributeValue);
				}
			}
			catch
			{
				// Any failure while reading attributes yields an empty collection, so every lookup
				// by the caller returns null.
				return (new System.Collections.Specialized.NameValueCollection());
			}

			// set additional info
			try
			{
				info.Add("CodeBase", assembly.CodeBase.Replace("file:///", ""));
			}
			catch (NotSupportedException)
			{
				info.Add("CodeBase", "(not supported)");
			}

			// DateTime.MaxValue is the failure marker from AssemblyBuildDate.
			DateTime dt = AssemblyBuildDate(assembly);
			if (dt == DateTime.MaxValue)
			{
				info.Add("BuildDate", "(unknown)");
			}
			else
			{
				info.Add("BuildDate", dt.ToString("yyyy-MM-dd HH:mm"));
			}

			try
			{
				info.Add("Location", assembly.Location);
			}
			catch (NotSupportedException)
			{
				info.Add("Location", "(not supported)");
			}

			try
			{
				// A version of 0.0 is reported as unknown rather than shown.
				if (assembly.GetName().Version.Major == 0 & assembly.GetName().Version.Minor == 0)
				{
					info.Add("Version", "(unknown)");
				}
				else
				{
					info.Add("Version", assembly.GetName().Version.ToString());
				}
			}
			catch
			{
				info.Add("Version", "(unknown)");
			}

			info.Add("FullName", assembly.FullName);

			return info;
		}

		/// <summary>
		/// Возвращает дату компиляции сборки.
		/// </summary>
		/// <param name="assembly">Проверяемая сборка.</param>
		/// <returns>Дата сборки или <see cref="DateTime.MaxValue"/> в случае ошибки.</returns>
		private static System.DateTime AssemblyBuildDate(System.Reflection.Assembly assembly)
		{
			try
			{
				Version version = assembly.GetName().Version;
				DateTime buildDate = DateTime.MinValue;

                // "01/01/2000" parses the same whether the culture reads the day or the month
                // first.
                DateTime verBuild = Convert.ToDateTime("01/01/2000");
                // Build counts days from the base date and Revision counts seconds since midnight
                // divided by two. For example, Build 7000 with Revision 21600 gives 7000 days
                // later at 12:00:00.
                verBuild = verBuild.AddDays(version.Build);
                buildDate = verBuild.AddSeconds(version.Revision * 2);
				// Shifts the result by one hour when it falls inside daylight saving time.
				if (TimeZone.IsDaylightSavingTime(buildDate,
					TimeZone.CurrentTimeZone.GetDaylightChanges(buildDate.Year)))
				{
					buildDate = buildDate.AddHours(1);
				}
				// A date in the future, a Build below 730 (under two years past the base date), or
				// a zero Revision means the version was not generated this way, so the file time
				// is used instead.
				if (buildDate > DateTime.Now | version.Build < 730 | version.Revision == 0)
				{
					//  Data from the File System for assemblies without version info
					//  using last modified time of the file in place of Build Date
                    buildDate = AssemblyLastWriteTime(assembly);
				}
				return buildDate;
			}
			catch
			{
				// Any failure gives MaxValue, which the caller shows as "(unknown)".
				return DateTime.MaxValue;
			}
		}

        /// <summary>
        /// Возвращает "постоянную" дату последнего изменения сборки.
        /// </summary>
        /// <param name="assembly">Проверяемая сборка.</param>
        /// <returns>Дата сборки или <see cref="DateTime.MaxValue"/> в случае ошибки.</returns>
        private static DateTime AssemblyLastWriteTime(System.Reflection.Assembly assembly)
        {
            try
            {
                // Location is empty for assemblies loaded from memory. Those get MaxValue.
                if (!String.IsNullOrEmpty(assembly.Location))
                    return System.IO.File.GetLastWriteTime(assembly.Location);
            }
            catch { }
            return DateTime.MaxValue;
        }

		/// <summary>
		/// Получает информацию о процессах.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
        /// Процесс System Idle (ид. = 0) в результат не включается.
        /// </remarks>
		internal static string GetProcessesInfo()
		{
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                System.Management.ObjectQuery q = new System.Management.ObjectQuery("SELECT * FROM Win32_Process");
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(q))
                using (System.Management.ManagementObjectCollection processes = searcher.Get())
                {
                    foreach (System.Management.ManagementObject process in processes)
                    {
                        // The unboxing cast only works because WMI returns ProcessId as uint32.
                        uint processId = (uint)process["ProcessId"];
                        // Process id 0 is skipped, matching the remark above.
                        if (processId == 0) 
                            continue;
                        DateTime creationDate = ParseCIMDateTime((string)process["CreationDate"]);
                        sb.AppendLine(string.Format("{0}, {1}, {2}, {3}, {4}",
                            process["Name"], processId, WmiGetUserName(process), creationDate, process["CommandLine"]));
                    }
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // On any failure, partial output is discarded and only this text and the exception
                // are returned.
                return "Не удалось получить список процессов.\r\n" + ex.ToString();
            }
        }

        /// <summary>
        /// Конвертирует строку в формате CIM_DATETIME, возвращаемую Win32_Process.CreationDate, в <see cref="DateTime"/>.
        /// </summary>
        /// <param name="wmiDate">Значение поля CreationDate свойства Win32_Process в формате CIM_DATETIME.</param>
        /// <returns>Созданный объект <see cref="DateTime"/> или <see cref="DateTime.MinValue"/> в случае ошибки.</returns>
        private static DateTime ParseCIMDateTime(string wmiDate)
        {
            DateTime result = DateTime.MinValue;

            if (wmiDate != null && wmiDate.IndexOf('.') != -1)
            {
                // Строка с датой в формате yyyymmddHHMMSS.mmmmmmsUUU
                // Далее из нее берется только yyyymmddHHMMSS.mmm
                string input = wmiDate.Substring(0, wmiDate.IndexOf('.') + 4);
                // 18 characters means 14 date and time digits, the dot and 3 millisecond digits.
                // Shorter input yields DateTime.MinValue.
                if (input.Length == 18)
                {
                    int year = int.Parse(input.Substring(0, 4));
                    int month = int.Parse(input.Substring(4, 2));
                    int day = int.Parse(input.Substring(6, 2));
                    int hour = int.Parse(input.Substring(8, 2));
                    int minute = int.Parse(input.Substring(10, 2));
                    int second = int.Parse(input.Substring(12, 2));
                    int millisecond = int.Parse(input.Substring(15, 3));
                    // The UTC offset suffix is ignored, so the time is taken exactly as reported.
                    // Non-digit characters make int.Parse throw, which leaves the handling to the
                    // caller.
                    result = new DateTime(year, month, day, hour, minute, second, millisecond);
                }
            }

            return result;
        }

        /// <summary>
        /// Выполняет метод GetOwner для заданного объекта интерфейса IWin32_Process.
        /// </summary>
        /// <remarks>
        /// Для системных процессов, таких как System Idle (ид. = 0) и System (ид. = 4), запрос даст исключение типа <see cref="ManagementException"/>,
        /// для этих процессов будет возвращен ответ с кодом 8 что означает "Неизвестная ошибка".
        /// Однако, т.к. существует возможность наличия пользовательского процесса с ид. = 0 или 4, то проверка на эти ид. не выполняется. 
        /// </remarks>
        /// <returns>В случае успеха - имя пользователя в формате домен\пользователь.
        /// Если результат запроса пользователя вернул ошибку - пустая строка.</returns>
        private static string WmiGetUserName(System.Management.ManagementObject wmiObject)
        {
            try
            {
                // Методы свойств с выходными параметрами возвращают первый параметр вызывающей стороне,
                // а остальные выходные параметры - вызывающей стороне через массив входных/выходных параметров,
                // который вызывает метод InvokeMethod. В случае с Win32_Process.GetOwner, будет возвращен
                // только массив, а не список возвращаемых строковых параметров.

                string[] outValue = new string[2];
                // InvokeMethod copies the out parameters back into the array in order: user first,
                // then domain.
                wmiObject.InvokeMethod("GetOwner", (object[])outValue);

                // Both parts must be present, otherwise an empty string is returned.
                if (outValue[0] != null && outValue[1] != null)
                    return outValue[1] + "\\" + outValue[0];
                else
                    return "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Получает количество дескрипторов GDI, используемых текущим процессом.
        /// </summary>
        /// <returns></returns>
        private static uint GetGuiResourcesGDICount()
        {
            // Flag 0 requests GDI objects and flag 1 requests USER objects.
            return GetGuiResources(System.Diagnostics.Process.GetCurrentProcess().Handle, 0);
        }

        /// <summary>
        /// Получает количество наборов объектов USER, используемых текущим процессом.
        /// </summary>
        /// <returns></returns>
        private static uint GetGuiResourcesUserCount()
        {
            return GetGuiResources(System.Diagnostics.Process.GetCurrentProcess().Handle, 1);
        }

        /// <summary>
        /// Возвращает версию IIS.
        /// </summary>
        /// <returns>
        /// Если сервер IIS не установлен или его версию не удалось определить, вернется (0,0).
        /// </returns>
        internal static Version GetIisVersion()
        {
            using (Microsoft.Win32.RegistryKey iisKey = Microsoft.Win32.Registry.LocalMachine.
                OpenSubKey(@"Software\Microsoft\InetStp", false))
            {
                if (iisKey != null)
                {
                    // DWORD registry values come back boxed as int. The default of -1 marks a
                    // missing value.
                    int major = (int)iisKey.GetValue("MajorVersion", -1);
                    int minor = (int)iisKey.GetValue("MinorVersion", -1);
                    if (major != -1 && minor != -1)
                    {
                        return new Version(major, minor);
                    }
                }
            }
            return new Version(0, 0);
        }

        /// <summary>
        /// Возвращает информацию о системе (операционная системы).
        /// </summary>
        /// <returns></returns>
        internal static string GetOsInfo()
        {
            // Version.Major = 6 is Windows 7 (or Windows Server 2008)
            // Version.Major = 5 and Version.Minor = 1 is Windows XP
            // Version.Major = 5 and Version.Minor = 0 is Windows 2000
            // Version.Major = 4 and Version.Minor = 0 and Version.Platform = Win32NT is Windows NT4
            // Version.Major = 4 and Version.Build = 1998 is Windows 98
            // Version.Major = 4 and Version.Build = 950 is Windows 95

            SYSTEM_INFO si = new SYSTEM_INFO();
            // When the entry point is missing, 65535 is stored, and since it is not a defined
            // member it prints as a number.
            try { GetNativeSystemInfo(ref si); } catch (EntryPointNotFoundException) { si.wProcessorArchitecture = ushort.MaxValue; }
            PROCESSOR_ARCHITECTURE pArch = (PROCESSOR_ARCHITECTURE)si.wProcessorArchitecture;

			return string.Format("{0} {1} {2}", System.Environment.OSVersion.Version.ToString(), 
				System.Environment.OSVersion.ServicePack, pArch);
        }

        internal static string GetIpAddressList()
        {
            try
            {
                System.Net.IPHostEntry ipHostEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
	            string ipList = String.Empty;
		        foreach (System.Net.IPAddress ipAddr in ipHostEntry.AddressList)
		        {
			        // Addresses are joined with "; ".
			        if (ipList != String.Empty) ipList += "; ";
			        ipList += ipAddr.ToString();
		        }
                return ipList;
            }
            catch (Exception ex)
            {
                // The failure is logged and the report continues with an empty list.
                AppLogger.LogError("Ошибка при получении списка IP адресов. " + ex.ToString(), CLASS_NAME);
                return "";
            }
        }

		/// <summary>
		/// Получает информацию о системе (компьютере).
		/// </summary>
		/// <returns></returns>
		internal static string GetInfo()
		{
			System.Text.StringBuilder str = new System.Text.StringBuilder();

			try
			{
                str.AppendLine(string.Format("ОС: {0}\r\nFramework: v{1}\r\n{2}\r\nIIS: v{3}",
                    GetOsInfo(), System.Environment.Version, GetSystemHardwareInfo(), GetIisVersion()));

				ulong freePhysicalMem = 0;
				ulong totalPhysicalMem = 0;
				ulong freeVirtualMem = 0;
				ulong totalVirtualMem = 0;
				DateTime startDate = DateTime.MinValue;
				// If Win32_OperatingSystem is not implemented, the memory values stay 0 and the
				// boot time stays DateTime.MinValue.
				try {
				using (System.Management.ManagementClass mc =
					new System.Management.ManagementClass("Win32_OperatingSystem"))
				{
					using (System.Management.ManagementObjectCollection moc = mc.GetInstances())
					{
						foreach (System.Management.ManagementObject mo in moc)
						{
                            // WMI reports these values as uint64 kilobytes. Dividing by 1024 gives
                            // megabytes, e.g. 8388608 becomes 8192.
                            freePhysicalMem = (ulong)mo.Properties["FreePhysicalMemory"].Value / 1024;
                            totalPhysicalMem = (ulong)mo.Properties["TotalVisibleMemorySize"].Value / 1024;
                            freeVirtualMem = (ulong)mo.Properties["FreeVirtualMemory"].Value / 1024;
                            totalVirtualMem = (ulong)mo.Properties["TotalVirtualMemorySize"].Value / 1024;
                            string dt = mo.Properties["LastBootUpTime"].Value as string;
                            if (dt != null) 
                                startDate = ParseCIMDateTime(dt);
						}
					}
				}
				} catch (NotImplementedException) { }
                str.AppendLine(string.Format("Свободной физической памяти: {0} из {1} Мб",
					freePhysicalMem, totalPhysicalMem));
                str.AppendLine(string.Format("Свободной виртуальной памяти: {0} из {1} Мб",
					freeVirtualMem, totalVirtualMem));
				
				//http://www.recipes4dev.com/snippets/system-environment-class-members
                str.AppendLine(string.Format("Имя компьютера: {0}", System.Environment.MachineName));
                str.AppendLine(string.Format("Имя пользователя в Windows: {0}",
					System.Security.Principal.WindowsIdentity.GetCurrent().Name));

				// http://msdn.microsoft.com/en-us/library/aa394552.aspx - Win32_OperatingSystem.LastBootUpTime
                str.AppendLine("Время запуска операционной системы: " + startDate);
                str.AppendLine("Время старта приложения: " + Process.GetCurrentProcess().StartTime);

                str.AppendLine("Путь установки веб-интерфейса: " + AppDomain.CurrentDomain.BaseDirectory);
                str.AppendLine("Командная строка: " + Environment.CommandLine);
				str.AppendLine(string.Format("Время создания данного отчета: {0} ({1})",
					 DateTime.Now, System.TimeZone.CurrentTimeZone.StandardName));

                // MSDN: http://msdn.microsoft.com/en-us/library/system.net.dns.aspx.
                str.AppendLine("Список IP адресов: " + GetIpAddressList());

                // http://msdn.microsoft.com/en-us/library/system.windows.forms.screen.allscreens.aspx
				try {
				// Screen lines appended before a TypeInitializationException are kept.
				for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
				{
                    str.AppendLine(string.Format("Разрешение экрана {0}: {1}x{2}", i,
						System.Windows.Forms.Screen.AllScreens[i].Bounds.Width,
						System.Windows.Forms.Screen.AllScreens[i].Bounds.Height));
				}
				} catch (TypeInitializationException) { }

                // A missing GetGuiResources entry point only drops this line.
                try {
                str.AppendLine(string.Format("Объекты USER: {0}, GDI: {1}", GetGuiResourcesUserCount(),
					GetGuiResourcesGDICount()));
                } catch (EntryPointNotFoundException) { }

				try
				{
					using (Microsoft.Win32.RegistryKey key = 
						Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
					{
						if (key != null)
						{
							string ports = "";
							string[] names = key.GetValueNames();
							foreach (string name in names)
							{
								if (ports.Length > 0)
									ports += ", ";
                                // Entries under SERIALCOMM are read as strings.
                                string value = (string)key.GetValue(name);
								ports += string.Format("{0}={1}", name, value);
							}
							str.AppendLine("Последовательные порты: " + ports);
						}
					}
				}
				catch (Exception ex)
				{
					// http://msdn.microsoft.com/en-us/library/microsoft.win32.registry.localmachine.aspx
					// http://msdn.microsoft.com/en-us/library/microsoft.win32.registry.aspx
					AppLogger.LogError("Ошибка при получении списка COM-портов. " + ex.ToString(),
						CLASS_NAME);
				}

				// MSDN: http://msdn.microsoft.com/en-us/library/system.io.directory.currentdirectory.aspx
                str.AppendLine("Текущий каталог: " + System.IO.Directory.GetCurrentDirectory());

			}
			catch (Exception ex)
			{
				// Lines appended before the failure are kept, and the sections below still run.
				AppLogger.LogError("Ошибка при получении информации о системе. " + ex.ToString(),
					CLASS_NAME);
			}

            // Путь к директории с журналом, используемый Rallatro.LogManager
            str.AppendLine("Журналы протоколирования: " + System.IO.Path.Combine(
                System.Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData), @"RALLATRO\Logs"));

            // Сведения о дисках
            try
            {
                // Drive and environment sections have their own try blocks, so a failure in one
                // does not hide the other.
                str.AppendLine("Информация о дисках:");
                foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
                {
                    str.Append(string.Format("Диск {0} :: Тип: {1}", drive.Name, drive.DriveType));
                    // DriveFormat and the size properties throw on drives that are not ready, so
                    // only type and name are shown for those.
                    if (drive.IsReady)
                    {
                        // Bytes become megabytes, e.g. 500107862016 becomes 476940.
                        str.Append(string.Format(", Файловая система: {0}, Всего: {1} Мб, Свободно: {2} Мб, " +
                            "Сводобно для пользователя: {3} Мб", drive.DriveFormat, drive.TotalSize / 1024 / 1024,
                            drive.TotalFreeSpace / 1024 / 1024, drive.AvailableFreeSpace / 1024 / 1024));
                    }
                    str.AppendLine();
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogError("Ошибка при получении информации о дисках. " + ex.ToString(), CLASS_NAME);
            }

            // Переменные окружения
            try
            {
                str.AppendLine("Переменные окружения:");
                // The order follows the environment table, not alphabetical order.
                foreach (System.Collections.DictionaryEntry de in System.Environment.GetEnvironmentVariables())
                {
                    str.AppendLine("\t" + de.Key + ": " + de.Value);
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogError("Ошибка при получении переменных окружения. " + ex.ToString(), CLASS_NAME);
            }

			// Removes the trailing newline, as in GetAssembliesInfo.
			return str.ToString().TrimEnd(new char[] { '\r', '\n' });
		}

        /// <summary>
		/// Получает информацию об оборудовании компьютера.
		/// </summary>
		/// <returns></returns>
		private static string GetSystemHardwareInfo()
		{
			System.Text.StringBuilder str = new System.Text.StringBuilder();

            try
            {
                using (System.Management.ManagementObjectSearcher s = 
                    new System.Management.ManagementObjectSearcher("SELECT Name, Version FROM Win32_Processor"))
                {
                    using (System.Management.ManagementObjectCollection mc = s.Get())
                    {
                        foreach (System.Management.ManagementObject mo in mc)
                        {
                            // Only the first processor instance is reported. A null Name or
                            // Version throws and ends up in the error text.
                            str.AppendFormat("Процессор: {0} {1}", mo.Properties["Name"].Value.ToString().Trim(),
                                mo.Properties["Version"].Value.ToString().Trim());
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                str.AppendFormat("<Не удалось получить информацию о процессоре: {0}>", ex.ToString());
            }

            // The newline is always written, so the memory text starts on its own line even after
            // a processor error.
            str.Append(Environment.NewLine);

            try
            {
                using (System.Management.ManagementObjectSearcher s =
                    new System.Management.ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    foreach (System.Management.ManagementObject mo in s.Get())
                    {
                        str.AppendFormat("Физическая память: {0} Мб", 
                            Convert.ToUInt64(mo.Properties["TotalPhysicalMemory"].Value) / 1048576);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                str.AppendFormat("<Не удалось получить информацию о памяти: {0}>", ex.ToString());
            }

            return str.ToString();
		}

		#region library function declares

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern uint GetGuiResources(IntPtr hProcess, uint uiFlags);

		#endregion
	}

    /// <summary>
    /// Содержит реализацию статических свойств для доступа к приложенческой информации текущей сессии подключения
    /// к ASP.NET приложению.
    /// </summary>
    /// <remarks>
    /// Для доступа к текущей сессии используется <see cref="System.Web.HttpContext.Current"/>, поэтому текущее 
    /// свойство настроено на работу с запросами интернет страниц. Во время вызовов методов, не по запросу страниц,
    /// доступ к свойствам может вернуть пустые значения. Необходимо использовать свойство IsExists для проверки
    /// создания сессии.
    /// Текущие свойства создаются при первом запросе страницы литического интерфейса.
    /// </remarks>
    internal class SessionContext
    {
        /// <summary>
        /// Идентификатор класса для логгирования ошибок/предупреждений.
        /// </summary>
        private static readonly string CLASS_NAME = typeof(SessionContext).FullName;
        
        /// <summary>
        /// Внутренняя ссылка на текущий процесс сессии.
        /// </summary>
        private RallatroServer server;
        
        /// <summary>
        /// Внутренняя ссылка на текущий процесс работы со справками и отчетами.
        /// </summary>
        private Rallatro.Reports.ReportManager reports;

        /// <summary>
        /// Возвращает ссылку на текущий процесс сессии.
        /// </summary>
        private static SessionContext Current
        {
            get
            {
                // Returns null outside a request or when the request has no session state.
                if (System.Web.HttpContext.Current == null || System.Web.HttpContext.Current.Session == null)
                    return null;
                else
                    return (SessionContext)System.Web.HttpContext.Current.Session["SessionContext"];
            }
            // Requires a current HttpContext with a session, otherwise the assignment throws.
            set { System.Web.HttpContext.Current.Session["SessionContext"] = value; }
        }

        /// <summary>
        /// Возвращает ссылку на синглтон для работы с текущей системой Rallatro.
        /// </summary>
        public static RallatroServer Server
        {
            get
            {
                if (Current == null)
                    return null;
                else
                    return Current.server;
            }
        }

        /// <summary>
        /// Возвращает ссылку на синглтон для работы со справками и отчетами.
        /// </summary>
        public static Rallatro.Reports.ReportManager Reports
        {
            get
            {
                if (Current == null)
                    return null;
                else
                    return Current.reports;
            }
        }

        /// <summary>
        /// Возвращает значение, указывающее на то, что текущий процесс сессии был корректно создан 
        /// при первом запросе.
        /// </summary>
        public static bool IsExists
        {
            // Both references are required, so a context created without them does not count.
            get { return Current != null && Current.server != null && Current.reports != null; }
        }

        /// <summary>
        /// Создает текущий процесс сессии.
        /// </summary>
        public static void Initialize()
        {
            // Replaces any context already stored in the session under "SessionContext".
            Current = new SessionContext();
        }

        /// <summary>
        /// Заполняет разделяемые на всю сессию переменные, такие как ссылки на <see cref="RallatroServer"/>.
        /// </summary>
        private SessionContext()
        {
            AppLogger.LogDebug("Инициализация Rallatro фреймворк...", CLASS_NAME);

            if (server == null)
                server = new RallatroServer();
            // The timeout is set before the ReportManager is built on the same server.
            server.DefaultRequestTimeout = Configuration.OperationTimeout;

            if (reports == null)
                reports = new Rallatro.Reports.ReportManager(server);
        }
    }

    /// <summary>
	/// Формат возвращаемого на клиент объекта с ошибкой.
	/// </summary>
    public class AjaxError
    {
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public string ErrorMessage;
        
        /// <summary>
        /// Код ошибки.
        /// </summary>
        public int ErrorCode;
    }
}
