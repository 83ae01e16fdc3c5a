// Namespaces of BRARORIA.KM.Core that the files of this assembly import but use nothing from.
namespace BRARORIA.KM.Core.Base { }
namespace BRARORIA.KM.Core.Organization { }
namespace BRARORIA.KM.Core.Document { }
