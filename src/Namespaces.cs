// Пространства имен веб-интерфейса, которые подключают его файлы.
namespace Rallatro.Web.Session { }
namespace Rallatro.Web.Data { }
namespace Rallatro.Web.Filter { }
namespace Rallatro.Web.Exchange { }
namespace Rallatro.Web.Report { }
