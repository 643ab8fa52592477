/*
 * Maps domain enum values to site-relative image URLs under /Images. Most methods are a plain
 * switch. Values with no icon (CommunicationLink.None, IncidentImportance.None and false) map to
 * an empty string. Any value not listed throws a generic Exception naming it, so adding an enum
 * member needs a matching case here.
 */
using System;
using System.Web;

using Rallatro.Core;
using Rallatro.Poll;
using Rallatro.Diag;

namespace Rallatro.Web
{
	/// <summary>
	/// Предоставляет значения-ссылки на графические элементы приложения по заданным типизированным данным.
	/// </summary>
	internal class Images
	{
		/// <summary>
		/// Only Error, Warning and Information are mapped; any other MessageType value throws
		/// instead of yielding an empty URL.
		/// </summary>
		internal static string GetImageUrlForMessageType(MessageType type)
		{
			switch (type)
			{
				case MessageType.Error:
					return "/Images/msg_error.png";
				case MessageType.Warning:
					return "/Images/msg_warning.png";
				case MessageType.Information:
					return "/Images/msg_information.png";
				default:
					throw new Exception("Не поддерживаемый тип сообщения MessageType: " + type);
			}
		}

		/// <summary>
		/// File names reuse the enum member names, e.g. SystemType.Heat gives
		/// /Images/syst_Heat.png.
		/// </summary>
		internal static string GetImageUrlForSystemType(SystemType value)
		{
			switch (value)
			{
				case SystemType.ColdWater:
					return "/Images/syst_ColdWater.png";
				case SystemType.Electricity:
					return "/Images/syst_Electricity.png";
				case SystemType.Gas:
					return "/Images/syst_Gas.png";
				case SystemType.Heat:
					return "/Images/syst_Heat.png";
				case SystemType.HotWater:
					return "/Images/syst_HotWater.png";
				case SystemType.Steam:
					return "/Images/syst_Steam.png";
				default:
					throw new Exception("Указанный тип системы не поддерживается SystemType: " + value);
			}
		}

		/// <summary>
		/// MeasurePointState.None has its own image rather than an empty string, unlike the None
		/// cases of the link and incident maps.
		/// </summary>
		internal static string GetImageUrlForMeasurePointState(MeasurePointState value)
		{
			switch (value)
			{
				case MeasurePointState.Normal:
					return "/Images/state_Normal.png";
				case MeasurePointState.Warning:
					return "/Images/state_Warning.png";
				case MeasurePointState.Error:
					return "/Images/state_Error.png";
				case MeasurePointState.None:
					return "/Images/state_None.png";
				default:
					throw new Exception("Указанное состояние точки учета не поддерживается MeasurePointState: " + value);
			}
		}

		/// <summary>
		/// CommunicationLink.None returns an empty string rather than throwing, so an entity
		/// without a channel gets no icon.
		/// </summary>
		internal static string GetImageUrlForCommLinkType(CommunicationLink value)
		{
			switch (value)
			{
				case CommunicationLink.None:
					return "";
				case CommunicationLink.Dialup:
					return "/Images/link_Dialup.png";
				case CommunicationLink.Direct:
					return "/Images/link_Direct.png";
				case CommunicationLink.Gprs:
					return "/Images/link_Gprs.png";
				case CommunicationLink.Gsm:
					return "/Images/link_Gsm.png";
				case CommunicationLink.Ip:
					return "/Images/link_Ip.png";
				default:
					throw new Exception("Указанный тип канала связи не поддерживается CommunicationLink: " + value);
			}
		}

		/// <summary>
		/// Shares the importance_* images with GetImageUrlForImportance, so replacing those files
		/// changes both icon sets together.
		/// </summary>
		internal static string GetImageUrlForIncidentImportance(IncidentImportance value)
		{
			switch (value)
			{
				case IncidentImportance.None:
					return "";
				case IncidentImportance.Info:
					return "/Images/importance_info.png";
				case IncidentImportance.Warning:
					return "/Images/importance_warning.png";
				case IncidentImportance.Error:
					return "/Images/importance_error.png";
				default:
					throw new Exception("Указанное важность нештатной ситуации не поддерживается IncidentImportance: " + value);
			}
		}

		/// <summary>
		/// Unlike the incident variant, there is no None case here; any unlisted Importance value
		/// throws.
		/// </summary>
		internal static string GetImageUrlForImportance(Importance value)
		{
			switch (value)
			{
				case Importance.Info:
					return "/Images/importance_info.png";
				case Importance.Warning:
					return "/Images/importance_warning.png";
				case Importance.Error:
					return "/Images/importance_error.png";
				default:
					throw new Exception("Указанное важность уведомления не поддерживается Importance: " + value);
			}
		}

		internal static string GetImageUrlForBoolValue(bool value)
		{
			// false yields an empty string, the same no-icon result the None cases return.
			return (value) ? "/Images/check.png" : "";
		}
	}
}
