// Stand-in for the maker's other libraries: the namespaces that src/ only imports, declared empty (no type from them is used).

namespace BackendEnumV3 { }

namespace com.obrevo.bellxata { }

namespace com.valravo.threadHelp { }

namespace CyteTecGUI.Localization { }

namespace CyteTecPlatform { }

namespace CyteTecs { }

namespace CyteTecServices.ReturningService { }

namespace DallaBexRest { }

namespace FacebookClient { }

namespace Medalla { }

namespace NvUtil { }

namespace Translation { }

namespace ValneviaLibrary.NovaData.Async.Response { }

namespace ValneviaLibrary.NovaData.Backend { }

namespace ValneviaLibrary.NovaData.Backend.Notification { }

namespace ValneviaLibrary.NovaData.Backend.Route { }

namespace ValneviaLibrary.NovaData.Backend.V3.Model { }

namespace ValneviaLibrary.NovaData.Utils { }

namespace ValneviaLibrary.NovaData.Utils.Security { }
