/*
 * Configures the MvvmCross container at startup. Every creatable class whose name ends in Service
 * is bound to its interfaces as a lazy singleton. Plugin singletons and MvvmCross infrastructure
 * are registered next, and CustomAppStart is set to choose the first screen.
 */
using System;
using Acr.UserDialogs;
using MonkeyCache;
using MonkeyCache.SQLite;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using PriteTia.Helpers;
using PriteTia.Interfaces;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace PriteTia
{
    public class CoreApp : MvxApplication
    {
        public override void Initialize()
        {
            // this sets up all the types, adds all the services etc
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            // MonkeyCache needs its application id set before Barrel.Current is first used; the
            // registration below reads Barrel.Current only later, through a factory.
            Barrel.ApplicationId = "PriteTia";

            // The factory overloads defer reading each Current value until the interface is first
            // resolved; that instance is then reused.
            Mvx.IoCProvider.RegisterSingleton<IGeolocator>(() => CrossGeolocator.Current);
            Mvx.IoCProvider.RegisterSingleton<IPermissions>(() => CrossPermissions.Current);
            Mvx.IoCProvider.RegisterSingleton<IPhoneCallTask>(() => CrossMessaging.Current.PhoneDialer);
            Mvx.IoCProvider.RegisterSingleton<IEmailTask>(() => CrossMessaging.Current.EmailMessenger);
            Mvx.IoCProvider.RegisterSingleton<IBarrel>(() => Barrel.Current);
            Mvx.IoCProvider.RegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);
            // Lazy registrations build the concrete type on first resolve and inject its
            // constructor dependencies from the container.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDateHelper, DateHelper>();

            // These three are created right away and registered as ready instances.
            Mvx.IoCProvider.RegisterSingleton<IMvxSettings>(new MvxSettings());
            Mvx.IoCProvider.RegisterSingleton<IMvxStringToTypeParser>(new MvxStringToTypeParser());
            Mvx.IoCProvider.RegisterSingleton<IMvxTypeToTypeLookupBuilder>(new MvxViewModelViewLookupBuilder());

            // The framework resolves CustomAppStart with its constructor dependencies when the app
            // starts.
            RegisterCustomAppStart<CustomAppStart>();
        }
    }
}
