// Namespaces of the game's own libraries that the scripts import but take no type from.
namespace CyteTec.Data { }
namespace CyteTec.Data.Json { }
namespace CyteTec.Log { }
namespace CyteTec.Principal { }
namespace CyteTec.Containers { }
