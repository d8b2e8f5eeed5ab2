// Namespaces some of the EI server's view models import while using nothing from them (the
// views, native calls, card parsers and device helpers they name live in RentaLia,
// ZalraVex.Interface and RentaLia.Interfaces). Declared here so those imports resolve.
namespace RentaLia.Views { }
namespace RentaLia.Native { }
namespace RentaLia.Infrastructure.CardParsers { }
namespace ZalraVex.Helpers { }
