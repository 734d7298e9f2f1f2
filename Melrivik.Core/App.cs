/*
 * Sets up dependency injection and the local database when the MvvmCross application starts.
 * Initialize first registers services by naming convention and then resolves the database service
 * from that registration. It builds every repository over that service's single shared connection,
 * registers the remaining services as ready-made instances, and creates the entity tables last.
 */
using Melrivik.Core.Services;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Repository;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;

namespace Melrivik.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // Scans this assembly for creatable classes whose names end in "Service" and registers
            // each under its interfaces; an instance is built only when first resolved, then
            // reused.
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            RegisterCustomAppStart<AppStart>();

            // This resolve depends on the convention scan above having registered an
            // IDatabaseService implementation, so the scan must stay before it.
            var databaseService = Mvx.IoCProvider.Resolve<IDatabaseService>();

            // All eight repositories receive the same Connection object, so they share one
            // database connection for the app's lifetime.
            Mvx.IoCProvider.RegisterSingleton<ICategoryRepository>(new CategoryRepository(databaseService.Connection));
            Mvx.IoCProvider.RegisterSingleton<ISetRepository>(new SetRepository(databaseService.Connection));
            Mvx.IoCProvider.RegisterSingleton<ILevelResultRepository>(new LevelResultRepository(databaseService.Connection));
            Mvx.IoCProvider.RegisterSingleton<IFavoriteRepository>(new FavoriteRepository(databaseService.Connection));
            Mvx.IoCProvider.RegisterSingleton<ILanguageRepository>(new LanguageRepository(databaseService.Connection));
            Mvx.IoCProvider.RegisterSingleton<IWordRepository>(new WordRepository(databaseService.Connection));
            Mvx.IoCProvider.RegisterSingleton<IUserRepository>(new UserRepository(databaseService.Connection));
            Mvx.IoCProvider.RegisterSingleton<IFolderRepository>(new FolderRepository(databaseService.Connection));

            Mvx.IoCProvider.RegisterSingleton<IMessagesService>(new MessagesService());
            Mvx.IoCProvider.RegisterSingleton<INotificationsService>(new NotificationsService());

            Mvx.IoCProvider.RegisterSingleton<IAccountService>(new AccountService());
            Mvx.IoCProvider.RegisterSingleton<IApplicationService>(new ApplicationService());
            Mvx.IoCProvider.RegisterSingleton<IEncrypterService>(new EncrypterService());
            Mvx.IoCProvider.RegisterSingleton<ICategoryService>(new CategoryService());
            Mvx.IoCProvider.RegisterSingleton<ISyncService>(new SyncService());
            Mvx.IoCProvider.RegisterSingleton<IFriendsService>(new FriendsService());

            // Registered by concrete type rather than an interface, so callers must resolve
            // UserService itself, and each resolve produces a new instance instead of a singleton.
            Mvx.IoCProvider.RegisterType<UserService>();
            // Runs only after all registrations, as the final step of Initialize.
            CreateTables(databaseService);
        }

        private void CreateTables(IDatabaseService databaseService)
        {
            databaseService.Connection.CreateTable<Data.Models.Entities.CategoryEntity>();
            databaseService.Connection.CreateTable<Data.Models.Entities.SetEntity>();
            databaseService.Connection.CreateTable<Data.Models.Entities.WordEntity>();
            databaseService.Connection.CreateTable<Data.Models.Entities.LevelResultEntity>();
            databaseService.Connection.CreateTable<Data.Models.Entities.FavoriteEntity>();
            databaseService.Connection.CreateTable<Data.Models.Entities.LanguageEntity>();
            databaseService.Connection.CreateTable<Data.Models.Entities.FolderEntity>();
            databaseService.Connection.CreateTable<Data.Models.Entities.UserEntity>();
        }
    }
}
