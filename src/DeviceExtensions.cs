/*
 * Picks a per-platform value or runs a per-platform action based on Device.RuntimePlatform, so
 * callers can branch on iOS, Android and other platforms in a single call.
 */
using System;
using Xamarin.Forms;

namespace Gem2Go
{
    public static class DeviceExtensions
    {
        /// <summary>
        /// Any platform other than iOS or Android, including UWP, WPF and unknown ones, gets the
        /// third argument.
        /// </summary>
        public static T OnPlatform<T>(T iOS, T Android, T WinPhoneUWP)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return Android;
                default:
                    return WinPhoneUWP;
            }
        }

        /// <summary>
        /// iOS, Android and the "WPF" platform run their own action or fall back to Default when it
        /// is null; other platforms run only Default, and all-null arguments do nothing.
        /// </summary>
        public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    if (iOS != null)
                        iOS();
                    else if (Default != null)
                        Default();
                    break;
                case Device.Android:
                    if (Android != null)
                        Android();
                    else if (Default != null)
                        Default();
                    break;
                case "WPF":
                    if (WinPhone != null)
                        WinPhone();
                    else if (Default != null)
                        Default();
                    break;
                default:
                    if (Default != null)
                        Default();
                    break;
            }
        }
    }
}
