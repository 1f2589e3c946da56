// Stand-ins for the phone's SDKs and plug-ins: Firebase analytics (the events go nowhere),
// OneSignal push notifications (the phone can deliver an opened notification), in-app billing (the
// store answers unpaid: it cannot connect and no purchase is ever verified), the store listing and
// review page (the system opens them), the camera (this phone has none), pull-to-refresh and the progress
// ring.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => new FirebaseAnalytics();

        public void LogEvent(string name, Android.OS.Bundle parameters)
        {
        }
    }
}

namespace OneSignalSDK.Xamarin.Core
{
    public class Notification
    {
        public string notificationId { get; set; }
        public string body { get; set; }
        public IDictionary<string, object> additionalData { get; set; }
    }

    public class NotificationOpenedResult
    {
        public Notification notification { get; set; }
    }
}

namespace OneSignalSDK.Xamarin
{
    using OneSignalSDK.Xamarin.Core;

    public delegate void NotificationOpenedDelegate(NotificationOpenedResult result);
    public delegate Notification NotificationWillShowDelegate(Notification notification);

    public class PushSubscriptionState
    {
        public string userId { get; set; }
        public string pushToken { get; set; }
    }

    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        public PushSubscriptionState PushSubscriptionState { get; } = new PushSubscriptionState();

        public event NotificationOpenedDelegate NotificationOpened;
        public event NotificationWillShowDelegate NotificationWillShow;

        /// <summary>
        /// Registers this device: it gets a player id and a push token.
        /// </summary>
        public void Initialize(string appId)
        {
            PushSubscriptionState.userId = Android.Provider.Settings.Secure.GetString(null, Android.Provider.Settings.Secure.AndroidId);
            PushSubscriptionState.pushToken = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// What the SDK does when the user opens a push notification.
        /// </summary>
        public void DeliverOpened(Notification notification)
        {
            notification = NotificationWillShow?.Invoke(notification) ?? notification;
            NotificationOpened?.Invoke(new NotificationOpenedResult { notification = notification });
        }
    }
}

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public class InAppBillingPurchase
    {
    }

    public interface IInAppBillingVerifyPurchase
    {
        Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new UnpaidStore();

        /// <summary>
        /// A store this phone cannot reach: it never connects and has no purchases.
        /// </summary>
        private class UnpaidStore : IInAppBilling
        {
            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(false);

            public Task DisconnectAsync() => Task.CompletedTask;

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
                => Task.FromResult<IEnumerable<InAppBillingPurchase>>(new InAppBillingPurchase[0]);
        }
    }

    public class InAppBillingImplementation
    {
        public static class InAppBillingSecurity
        {
            /// <summary>
            /// Stands in for the plug-in's key transform and decodes nothing: the text comes back
            /// as it was given.
            /// </summary>
            public static string TransformString(string key, int i) => key;

            /// <summary>
            /// True only for a SHA1withRSA signature of the data that the given public key verifies;
            /// a missing key, data or signature never verifies.
            /// </summary>
            public static bool VerifyPurchase(string publicKey, string signedData, string signature)
            {
                if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(signature))
                    return false;
                try
                {
                    using (var rsa = RSA.Create())
                    {
                        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                        return rsa.VerifyData(Encoding.UTF8.GetBytes(signedData), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}

namespace Plugin.StoreReview.Abstractions
{
    public interface IStoreReview
    {
        void OpenStoreListing(string appId);
        void OpenStoreReviewPage(string appId);
    }
}

namespace Plugin.StoreReview
{
    using Plugin.StoreReview.Abstractions;

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new StoreReview();

        /// <summary>
        /// The system opens the app's page in the store, or its review page.
        /// </summary>
        public class StoreReview : IStoreReview
        {
            public void OpenStoreListing(string appId) => Xamarin.Forms.Platform.Android.HeadlessPlatform.OpenUri(new Uri("market://details?id=" + appId));

            public void OpenStoreReviewPage(string appId) => Xamarin.Forms.Platform.Android.HeadlessPlatform.OpenUri(new Uri("market://details?id=" + appId + "&showAllReviews=true"));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public bool RotateImage { get; set; }
        public bool AllowCropping { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public string Path { get; }

        public MediaFile(string path)
        {
            Path = path;
        }

        public Stream GetStream() => File.OpenRead(Path);

        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();

        /// <summary>
        /// This phone has no camera and no photo library.
        /// </summary>
        public class Media
        {
            public bool IsCameraAvailable => false;
            public bool IsTakePhotoSupported => false;
            public bool IsPickPhotoSupported => false;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult<MediaFile>(null);

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Task.FromResult<MediaFile>(null);
        }
    }
}

namespace Refractored.XamForms.PullToRefresh
{
    /// <summary>
    /// Holds its content; a pull runs RefreshCommand while IsRefreshing shows.
    /// </summary>
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullToRefreshLayout), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(System.Windows.Input.ICommand), typeof(PullToRefreshLayout));

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public System.Windows.Input.ICommand RefreshCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public Color RefreshColor { get; set; }

        public bool IsPullToRefreshEnabled { get; set; } = true;

        /// <summary>
        /// What a finger pulling the content down does.
        /// </summary>
        public void Pull()
        {
            if (IsPullToRefreshEnabled && IsEnabled && RefreshCommand?.CanExecute(null) == true)
                RefreshCommand.Execute(null);
        }
    }
}

namespace ProgressRingControl.Forms.Plugin
{
    public class ProgressRing : ProgressBar
    {
        public double RingThickness { get; set; }
        public Color RingBaseColor { get; set; }
        public Color RingProgressColor { get; set; }
    }
}
