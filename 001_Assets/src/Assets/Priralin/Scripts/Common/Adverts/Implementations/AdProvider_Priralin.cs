/*
 * In-house full-screen message that shows a native Android alert with configured text and buttons.
 * It keeps the latest config it was given, from Init or any Reconfigure, including the remote one.
 * The priralin_message_id key both enables it and names a persistent next-show timestamp.
 * CanDisplay allows a show only when that timestamp is missing or already past. The alert callback
 * stores a new time based on the button pressed.
 */
#region

using System;
using UnityEngine;

#endregion

namespace Priralin
{
    class AdProvider_Priralin : AdProvider
    {
        private ConfigFileContents config;

        public override string Identifier() { return "priralin"; }
        /// <summary>
        /// SelectProvider keeps this provider as a candidate even while Adverts.disableAds is set.
        /// </summary>
        public override bool DisplaysWhenDisabled() { return true; }
        public override void Reconfigure(ConfigFileContents advertConfig)
        {
            // The base call keeps the weight update. The whole config is then replaced, so a
            // remote config fully supersedes the local one for the message keys.
            base.Reconfigure(advertConfig);
            config = advertConfig;
        }

        public override void Init(ConfigFileContents config)
        {
            this.config = config;
        }

        public override void ShowFullScreen(string location)
        {
            if (config.ContainsKey("priralin_message_id"))
            {
                EtceteraAndroid.showAlert(string.Empty, config.GetString("priralin_message"),
                    config.GetString("priralin_message_yes"),
                    config.GetString("priralin_message_no"));

                // Removing the handler before adding it keeps a single subscription, even if the
                // alert is shown again before any click.
                EtceteraAndroidManager.alertButtonClickedEvent -= AlertClicked;
                EtceteraAndroidManager.alertButtonClickedEvent += AlertClicked;
            }
        }

        public override bool HasCapability(Capability c)
        {
            if (c == Capability.FullScreenAd)
            {
                return true;
            }

            return false;
        }

        private string CustomMessagePlayerPrefsKey()
        {
            // The key includes the message id, so a new message id starts with no stored schedule
            // and can show at once.
            return "adverts_priralin_message_nexttime_" +
                   config.GetString("priralin_message_id");
        }

        private void AlertClicked(string button)
        {
            // Buttons are matched by comparing the clicked label with the configured labels. Any
            // label that is neither the yes label nor the later label is treated as No.
            if (button == config.GetString("priralin_message_yes"))
            {
                Analytics.LogEvent("CustomAlert", "value=\"Yes\"");
                string url = config.GetString("priralin_message_link_ios");
                if (Middleware.GetAppStore() == AppStore.GooglePlay)
                {
                    url = config.GetString("priralin_message_link_googleplay");
                }
                else if (Middleware.GetAppStore() == AppStore.Amazon)
                {
                    url = config.GetString("priralin_message_link_amazon");
                }

                Application.OpenURL(url);
                // Yes waits twice the no interval. With the default of 60, that is 120 minutes.
                PersistentData.SetString(CustomMessagePlayerPrefsKey(),
                    DateTime.Now.AddMinutes(config.GetInt("priralin_message_no_minutes", 60) * 2).ToString());
            }
            else if (button == config.GetString("priralin_message_later"))
            {
                Analytics.LogEvent("CustomAlert", "value=\"Later\"");
                PersistentData.SetString(CustomMessagePlayerPrefsKey(),
                    DateTime.Now.AddMinutes(config.GetInt("priralin_message_later_minutes", 3)).ToString());
            }
            else
            {
                Analytics.LogEvent("CustomAlert", "value=\"No\"");
                PersistentData.SetString(CustomMessagePlayerPrefsKey(),
                    DateTime.Now.AddMinutes(config.GetInt("priralin_message_no_minutes", 60)).ToString());
            }
            // The handler unsubscribes after each click, so a later alert must subscribe again.
            EtceteraAndroidManager.alertButtonClickedEvent -= AlertClicked;
        }

        public override bool CanDisplay(Capability c)
        {
            if (!HasCapability(c) || !config.ContainsKey("priralin_message_id"))
            {
                return false;
            }

            if (!PersistentData.HasKey(CustomMessagePlayerPrefsKey()))
            {
                return true;
            }

            string dateTimeString = PersistentData.GetString(CustomMessagePlayerPrefsKey());
            DateTime dateTime;
            // If parsing fails, dateTime is DateTime.MinValue, so the difference is large and
            // positive and the message shows.
            DateTime.TryParse(dateTimeString, out dateTime);
            TimeSpan difference = DateTime.Now.Subtract(dateTime);
            // A positive difference means the scheduled time has passed.
            if (difference.TotalMinutes > 0)
            {
                return true;
            }

            return false;
        }
    }
}
