// Заменитель фреймворка Rallatro: пространства имен, которые файлы веб-интерфейса подключают,
// но типов из которых не используют. Каждое должно существовать, поэтому в каждом по одному пустому типу.
namespace Rallatro.TransitionModel { internal static class Namespace { } }
namespace Rallatro.BusinessLogic { internal static class Namespace { } }
namespace Rallatro.Data.Provider { internal static class Namespace { } }
namespace Rallatro.Data.AttributeExtensions { internal static class Namespace { } }
namespace Rallatro.Data.DataValueOperations { internal static class Namespace { } }
namespace Rallatro.Data.ConversionFormulas { internal static class Namespace { } }
namespace Rallatro.Localization { internal static class Namespace { } }
namespace Rallatro.Controls { internal static class Namespace { } }
namespace Rallatro.Security { internal static class Namespace { } }
namespace Rallatro.Exchange { internal static class Namespace { } }
namespace Rallatro.Messages { internal static class Namespace { } }
namespace Rallatro.Documents.Cards { internal static class Namespace { } }
namespace Rallatro.Documents { public class Calendar { } }
