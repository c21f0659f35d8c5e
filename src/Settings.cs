using System;
using System.ComponentModel;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;

namespace UnderGradFlash
{
    /// <summary>
    /// The user's settings, kept in the application settings of isolated storage.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        static Settings instance;

        bool playMode;
        bool autoPrompt;
        int advanceDelay;
        bool checkLinkedImages;
        Brush cardFrontBackground;
        Brush cardBackBackground;

        /// <summary>
        /// The file extensions the program takes, and the filters of its open dialogs.
        /// </summary>
        public static class FileAssociation
        {
            public const string PNGExtension = ".png";
            public const string JpegExtension = ".jpeg";
            public const string JpgExtension = ".jpg";
            public const string WMVExtension = ".wmv";
            public const string MP4Extension = ".mp4";
            public const string XmlExtension = "XML files (*.xml)|*.xml";
            public const string GenericFilterExtensions = "All files (*.*)|*.*";
        }

        Settings()
        {
            Reload();
        }

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                    instance = new Settings();
                return instance;
            }
        }

        /// <summary>
        /// True for normal play (New / Missed / Correct), false for spaced repetition.
        /// </summary>
        public bool PlayMode
        {
            get { return playMode; }
            set
            {
                playMode = value;
                OnPropertyChanged("PlayMode");
            }
        }

        /// <summary>
        /// In autoplay, ask for the result of each card.
        /// </summary>
        public bool AutoPrompt
        {
            get { return autoPrompt; }
            set
            {
                autoPrompt = value;
                OnPropertyChanged("AutoPrompt");
            }
        }

        /// <summary>
        /// Seconds between the steps of autoplay.
        /// </summary>
        public int AdvanceDelay
        {
            get { return advanceDelay; }
            set
            {
                advanceDelay = value;
                OnPropertyChanged("AdvanceDelay");
            }
        }

        /// <summary>
        /// At start, offer to load linked images that are not stored.
        /// </summary>
        public bool CheckLinkedImages
        {
            get { return checkLinkedImages; }
            set
            {
                checkLinkedImages = value;
                OnPropertyChanged("CheckLinkedImages");
            }
        }

        /// <summary>
        /// The background of card fronts: a gradient of two stops.
        /// </summary>
        public Brush CardFrontBackground
        {
            get { return cardFrontBackground; }
            set
            {
                cardFrontBackground = value;
                OnPropertyChanged("CardFrontBackground");
            }
        }

        /// <summary>
        /// The background of card backs: a gradient of two stops.
        /// </summary>
        public Brush CardBackBackground
        {
            get { return cardBackBackground; }
            set
            {
                cardBackBackground = value;
                OnPropertyChanged("CardBackBackground");
            }
        }

        static LinearGradientBrush Gradient(Color start, Color stop)
        {
            var brush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
            brush.GradientStops.Add(new GradientStop { Color = start, Offset = 0 });
            brush.GradientStops.Add(new GradientStop { Color = stop, Offset = 1 });
            return brush;
        }

        static string Stops(Brush brush)
        {
            var gradient = (LinearGradientBrush)brush;
            return gradient.GradientStops[0].Color + " " + gradient.GradientStops[1].Color;
        }

        static Brush ReadGradient(IsolatedStorageSettings settings, string key, Brush missing)
        {
            string value;
            if (!settings.TryGetValue(key, out value))
                return missing;
            var colors = value.Split(' ');
            return Gradient(ParseColor(colors[0]), ParseColor(colors[1]));
        }

        /// <summary>
        /// A colour written as #AARRGGBB (as Color.ToString writes it).
        /// </summary>
        internal static Color ParseColor(string text)
        {
            var value = uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        static T Read<T>(IsolatedStorageSettings settings, string key, T missing)
        {
            T value;
            return settings.TryGetValue(key, out value) ? value : missing;
        }

        /// <summary>
        /// Writes the settings to isolated storage.
        /// </summary>
        public void Save()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            settings["PlayMode"] = PlayMode;
            settings["AutoPrompt"] = AutoPrompt;
            settings["AdvanceDelay"] = AdvanceDelay;
            settings["CheckLinkedImages"] = CheckLinkedImages;
            settings["CardFrontBackground"] = Stops(CardFrontBackground);
            settings["CardBackBackground"] = Stops(CardBackBackground);
            settings.Save();
        }

        /// <summary>
        /// Reads the saved settings again, dropping unsaved changes.
        /// </summary>
        public void Reload()
        {
            Reset();
            var settings = IsolatedStorageSettings.ApplicationSettings;
            PlayMode = Read(settings, "PlayMode", PlayMode);
            AutoPrompt = Read(settings, "AutoPrompt", AutoPrompt);
            AdvanceDelay = Read(settings, "AdvanceDelay", AdvanceDelay);
            CheckLinkedImages = Read(settings, "CheckLinkedImages", CheckLinkedImages);
            CardFrontBackground = ReadGradient(settings, "CardFrontBackground", CardFrontBackground);
            CardBackBackground = ReadGradient(settings, "CardBackBackground", CardBackBackground);
        }

        /// <summary>
        /// Puts every setting back to its default (not saved until Save).
        /// </summary>
        public void Reset()
        {
            PlayMode = true;
            AutoPrompt = false;
            AdvanceDelay = 3;
            CheckLinkedImages = true;
            CardFrontBackground = Gradient(Colors.White, Color.FromArgb(255, 220, 230, 245));
            CardBackBackground = Gradient(Colors.White, Color.FromArgb(255, 245, 235, 210));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
