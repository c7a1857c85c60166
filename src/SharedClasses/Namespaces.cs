// Namespaces of the shared code that files import but take no type from (yet).
namespace SharedClasses { }
namespace SharedClasses.Assets { }
namespace SharedClasses.Backpack { }
namespace SharedClasses.Backpack.TransferObjects { }
namespace SharedClasses.Backpack.Utils { }
namespace SharedClasses.Backpack.Utils.ApplicationTypes { }
namespace SharedClasses.Communication { }
namespace SharedClasses.UserData { }
namespace SharedClasses.Users { }
namespace SharedClasses.Utils.Behaviors.Rendering { }
namespace SharedClasses.Voice { }
