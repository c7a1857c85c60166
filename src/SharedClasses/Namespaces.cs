// Namespaces of the shared code that files import but take no type from.
namespace SharedClasses.Assets { }
namespace SharedClasses.Backpack.TransferObjects { }
namespace SharedClasses.Communication { }
namespace SharedClasses.UserData { }
namespace SharedClasses.Users { }
namespace SharedClasses.Utils.Behaviors.Rendering { }
namespace SharedClasses.Voice { }
