// Stand-in for Xamarin.Forms' Android platform: Forms.Init, as on a phone, sets Device.PlatformServices
// (RuntimePlatform "Android", the main-thread dispatcher on the main looper, timers, named sizes, the app's
// assemblies for DependencyService and the renderer/effect registrar, OpenUriAction), Device.Info,
// Device.Idiom (phone, or tablet when the device's smallest width is 600 dp or more) and the system
// resources provider.
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public enum AndroidTitleBarVisibility
    {
        Default = 0,
        Never = 1,
    }

    public static class Forms
    {
        /// <summary>The activity Forms was initialised with.</summary>
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>The title bar's visibility the app last asked for.</summary>
        public static AndroidTitleBarVisibility TitleBarVisibility { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Looper.PrepareMainLooper();

            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo(activity);
            var configuration = activity.Resources.Configuration;
            Device.SetIdiom(configuration.SmallestScreenWidthDp >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);

            if (!IsInitialized)
            {
                ResourceManager.Init(activity.GetType().Assembly);
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            }
            IsInitialized = true;
        }

        public static void SetTitleBarVisibility(global::Android.App.Activity activity, AndroidTitleBarVisibility visibility) =>
            TitleBarVisibility = visibility;
    }

    /// <summary>Registers a renderer for an element type.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
        }
    }
}
