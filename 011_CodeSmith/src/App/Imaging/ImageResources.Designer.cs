namespace App.Imaging {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed partial class ImageResources {
        private static global::System.Drawing.Image backImage;
        private static global::System.Drawing.Image bigErrorImage;
        private static global::System.Drawing.Image bigError7Image;
        private static global::System.Drawing.Image bigInfoImage;
        private static global::System.Drawing.Image bigKeysImage;
        private static global::System.Drawing.Image bigWarningImage;
        private static global::System.Drawing.Image bulletImage;
        private static global::System.Drawing.Image errorImage;
        private static global::System.Drawing.Image goImage;
        private static global::System.Drawing.Image helpImage;
        private static global::System.Drawing.Image licenseImage;
        private static global::System.Drawing.Image noticeImage;
        private static global::System.Drawing.Image panelBackImage;
        private static global::System.Drawing.Image protectedSmallImage;
        private static global::System.Drawing.Image requiredImage;
        private static global::System.Drawing.Icon shieldIcon;
        private static global::System.Drawing.Image warningImage;
        private static global::System.Drawing.Image webLinkImage;
        
        internal static readonly byte[] BackBytes;
        
        internal static readonly byte[] BigErrorBytes;
        
        internal static readonly byte[] BigError7Bytes;
        
        internal static readonly byte[] BigInfoBytes;
        
        internal static readonly byte[] BigKeysBytes;
        
        internal static readonly byte[] BigWarningBytes;
        
        internal static readonly byte[] BulletBytes;
        
        internal static readonly byte[] ErrorBytes;
        
        internal static readonly byte[] GoBytes;
        
        internal static readonly byte[] HelpBytes;
        
        internal static readonly byte[] LicenseBytes;
        
        internal static readonly byte[] NoticeBytes;
        
        internal static readonly byte[] PanelBackBytes;
        
        internal static readonly byte[] ProtectedSmallBytes;
        
        internal static readonly byte[] RequiredBytes;
        
        internal static readonly byte[] ShieldBytes;

        internal static readonly byte[] WarningBytes;

        internal static readonly byte[] WebLinkBytes;

        private ImageResources() {
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Back_png {
            get {
                if ((backImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(BackBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        backImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return backImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image BigError_png {
            get {
                if ((bigErrorImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(BigErrorBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        bigErrorImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return bigErrorImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image BigError7_png {
            get {
                if ((bigError7Image == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(BigError7Bytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        bigError7Image = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return bigError7Image;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image BigInfo_png {
            get {
                if ((bigInfoImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(BigInfoBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        bigInfoImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return bigInfoImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image BigKeys_png {
            get {
                if ((bigKeysImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(BigKeysBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        bigKeysImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return bigKeysImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image BigWarning_png {
            get {
                if ((bigWarningImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(BigWarningBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        bigWarningImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return bigWarningImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Bullet_png {
            get {
                if ((bulletImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(BulletBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        bulletImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return bulletImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Error_png {
            get {
                if ((errorImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(ErrorBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        errorImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return errorImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Go_png {
            get {
                if ((goImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(GoBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        goImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return goImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Help_png {
            get {
                if ((helpImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(HelpBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        helpImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return helpImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image License_png {
            get {
                if ((licenseImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(LicenseBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        licenseImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return licenseImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Notice_png {
            get {
                if ((noticeImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(NoticeBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        noticeImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return noticeImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image PanelBack_png {
            get {
                if ((panelBackImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(PanelBackBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        panelBackImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return panelBackImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image ProtectedSmall_png {
            get {
                if ((protectedSmallImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(ProtectedSmallBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        protectedSmallImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return protectedSmallImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Required_png {
            get {
                if ((requiredImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(RequiredBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        requiredImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return requiredImage;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        public static System.Drawing.Icon Shield_ico {
            get {
                if ((shieldIcon == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(ShieldBytes)) {
                        shieldIcon = new System.Drawing.Icon(ms);
                    }
                }
                return shieldIcon;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Warning_png {
            get {
                if ((warningImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(WarningBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        warningImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return warningImage;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image WebLink_png {
            get {
                if ((webLinkImage == null)) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(WebLinkBytes)) {
                        System.Drawing.Image lessor = System.Drawing.Image.FromStream(ms);
                        webLinkImage = new System.Drawing.Bitmap(lessor, lessor.Size);
                    }
                }
                return webLinkImage;
            }
        }
    }
}
