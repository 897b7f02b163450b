/*
 * Holds the one shared current UI language and derives from it the XmlLanguage for date-time
 * pickers, raising property-change notifications for both so that listeners can follow. Setting
 * CurrentLang also sets DatetimePickerLang. The private constructor selects English, so the picker
 * language starts as "en-US".
 */
using System.Windows.Markup;

using Brireria.Base.Uitls.Models;
using Config;

namespace Brireria.Core.CommonConfig.Helper;

public class LangUsedToView : ViewModelBase
{
    /// <summary>
    /// Created eagerly with the class, so Instance is never null and the English default is in
    /// place before anything reads it.
    /// </summary>
    private static readonly LangUsedToView _instance = new();
    public static LangUsedToView Instance => _instance;

    private LangUsedToView()
    {
        CurrentLang = LanguageType.English;
    }

    private LanguageType _currentLang;

    public LanguageType CurrentLang
    {
        get => _currentLang;
        set
        {
            _currentLang = value;
            // The notification is raised on every assignment, even when the value is unchanged,
            // and before the picker language is updated.
            RaisePropertyChanged(nameof(CurrentLang));

            // Maps each language to a culture tag, for example LanguageType.Japan to "ja-JP"; any
            // value not listed goes to the default case and gets "zh-CN".
            switch (_currentLang)
            {
                case LanguageType.ChineseSimple:
                    DatetimePickerLang = XmlLanguage.GetLanguage("zh-CN");
                    break;
                case LanguageType.ChineseTraditional:
                    DatetimePickerLang = XmlLanguage.GetLanguage("zh-TW");
                    break;
                case LanguageType.English:
                    DatetimePickerLang = XmlLanguage.GetLanguage("en-US");
                    break;
                case LanguageType.France:
                    DatetimePickerLang = XmlLanguage.GetLanguage("fr-FR");
                    break;
                case LanguageType.Spain:
                    DatetimePickerLang = XmlLanguage.GetLanguage("es-ES");
                    break;
                case LanguageType.Japan:
                    DatetimePickerLang = XmlLanguage.GetLanguage("ja-JP");
                    break;
                case LanguageType.Korea:
                    DatetimePickerLang = XmlLanguage.GetLanguage("ko-KR");
                    break;
                case LanguageType.Arabic:
                    DatetimePickerLang = XmlLanguage.GetLanguage("ar-SA");
                    break;
                case LanguageType.Italy:
                    DatetimePickerLang = XmlLanguage.GetLanguage("it-IT");
                    break;
                case LanguageType.Portugal:
                    DatetimePickerLang = XmlLanguage.GetLanguage("pt-PT");
                    break;
                case LanguageType.German:
                    DatetimePickerLang = XmlLanguage.GetLanguage("de-DE");
                    break;
                case LanguageType.Turkey:
                    DatetimePickerLang = XmlLanguage.GetLanguage("tr-TR");
                    break;
                default:
                    DatetimePickerLang = XmlLanguage.GetLanguage("zh-CN");
                    break;
            }
        }
    }

    private XmlLanguage _datetimePickerLang;

    public XmlLanguage DatetimePickerLang
    {
        get => _datetimePickerLang;
        set
        {
            _datetimePickerLang = value;
            RaisePropertyChanged(nameof(DatetimePickerLang));
        }
    }
}
