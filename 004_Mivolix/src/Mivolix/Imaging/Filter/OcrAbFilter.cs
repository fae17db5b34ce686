using System;
using System.ComponentModel;
using DcRectangle = Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle;

namespace Mivolix.Imaging.Filter
{
    //Setting the parameters related to OCR character type recognition and detection mode
    public enum OCRMode
    {
        OCRA,
        OCRB,
    }

    //OcrA/OcrB engine
    public partial class OcrAbFilter : IImageFilter
    {
        #region Custom definition of filter parameters
        /// <summary>
        /// These key strings are matched by SetFilterProperty with an exact, case-sensitive Equals,
        /// so callers must pass them unchanged.
        /// </summary>
        public static string Prop_TargetArea = "TargetArea";
        public static string Prop_DetectAllArea = "DetectAllArea_Enabled";
        public static string Prop_OCRMode = "OcrMode";
        public static string Prop_AllCharacterType = "AllCharacterType_Enabled";
        public static string Prop_NumericCharacterType = "NumericCharacter_Enabled";
        public static string Prop_SmallAlphabetCharacterType = "SmallAlphabetType_Enabled";
        public static string Prop_CapitalAlphabetCharacterType = "CapitalAlphabetCharacter_Enabled";
        public static string Prop_SymbolCharacterType = "SymbolCharacter_Enabled";
        /// <summary>
        /// Unlike the other keys, this one has no Prop_ prefix, but SetFilterProperty treats it the
        /// same way.
        /// </summary>
        public static string MaxTextLength = "MaxTextLength";
        #endregion

        #region local variable //

        //Setting the parameters related to OCR character type recognition
        private bool m_detectAllArea;

        //The detection position inside the imaging board.
        private global::DocumentCapture.Core.DcRectangleF m_targetRectangle;

        //Detect the upper limit of the character string
        private int m_nMaxTextLength;

        //Detection character string
        private string m_text;

        //Location of detected reject mark position
        private Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle m_rcDetect;

        private OCRMode m_ocrMode;

        private bool m_smallAlphabetEnabled;
        private bool m_capitalAlphabetEnabled;
        private bool m_symbolAlphabetEnabled;
        private bool m_numericEnabled;
        private bool m_allCharacterType;

        private bool m_isProcessed;
        #endregion

        #region Constructor and destructor
        public OcrAbFilter()
        {
            // Defaults: OCR-B mode, every character type allowed through the all-types flag, and
            // the whole page searched.
            m_ocrMode = OCRMode.OCRB;
            m_smallAlphabetEnabled = false;
            m_capitalAlphabetEnabled = false;
            m_symbolAlphabetEnabled = false;
            m_numericEnabled = false;
            m_allCharacterType = true;
            m_text = string.Empty;
            // An empty result is what GetProperty reports if it is called before any detection has
            // run.
            m_rcDetect = Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle.Empty;
            m_isProcessed = false;
            m_detectAllArea = true;

            //Temporary setting
            m_targetRectangle = global::DocumentCapture.Core.DcRectangleF.Empty;
            // Text is cut to this length when OCRProperty is built, so 255 is the longest result
            // returned by default.
            m_nMaxTextLength = 255;
        }
        #endregion

        #region IImageFilter member
        //Filter ID (GUID text)
        public virtual Guid Id
        {
            get
            {
                // This is the same GUID that OCRFilter returns, so both classes report one filter
                // identity.
                Guid l_clId = new Guid("{DC4C0E85-53AE-4341-89FA-15BC977739AC}");
                return l_clId;
            }
        }


        //Suspend the filter process
        public virtual void Cancel()
        {
        }

        //It will be called each time notification of progress condition is sent.
        public virtual event ProgressChangedEventHandler ProgressChanged;

        //Implement progress condition notification event function
        //Regrettably, ProgressChanged cannot be overridden because GenerateEvent is set to false in the FilterFactoryClass.cs

        protected virtual void raise_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null call.
            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion //IImageFilter member

        #region implementation of the IImageFilter interface//
        public virtual IImageProperty GetProperty(int index)
        {
            // The index is ignored, and every call builds a new snapshot of the current text and
            // rectangle, truncated to m_nMaxTextLength.
            return new OCRProperty(m_text, m_rcDetect, m_nMaxTextLength);
        }


        //The number of the prepared property data which can be obtained is returned.
        public virtual int PropertyCount
        {
            get
            {
                int ret = 0;
                // The count stays 0 until m_isProcessed is set, which tells callers there is no
                // result to fetch yet.
                if (m_isProcessed == false)
                {
                    ret = 0;
                }
                else
                {
                    ret = 1;     //UI define character string detection result data
                }

                return ret;
            }
        }


        //Set a filter property (Property to specify system)
        public virtual void SetFilterProperty(string key, object value)
        {
            try
            {
                // Each key is tested on its own with no else, so an unknown key falls through
                // every test and changes nothing.
                if (Prop_AllCharacterType.Equals(key))
                {
                    m_allCharacterType = (bool)value;
                }

                if (Prop_NumericCharacterType.Equals(key))
                {
                    m_numericEnabled = (bool)value;
                }

                if (Prop_SmallAlphabetCharacterType.Equals(key))
                {
                    m_smallAlphabetEnabled = (bool)value;
                }

                if (Prop_CapitalAlphabetCharacterType.Equals(key))
                {
                    m_capitalAlphabetEnabled = (bool)value;
                }

                if (Prop_SymbolCharacterType.Equals(key))
                {
                    m_symbolAlphabetEnabled = (bool)value;
                }

                if (Prop_OCRMode.Equals(key))
                {
                    // The value must be a boxed int. A boxed OCRMode fails the cast, and the
                    // exception is swallowed below. Values outside the enum are not rejected.
                    m_ocrMode = (OCRMode)((int)value);
                }

                if(Prop_DetectAllArea.Equals(key))
                {
                    m_detectAllArea = (bool)value;
                }

                if(Prop_TargetArea.Equals(key))
                {
                    // The value must be a boxed DcRectangleF. A plain DcRectangle fails the cast
                    // and leaves the old area in place.
                    m_targetRectangle = (global::DocumentCapture.Core.DcRectangleF)value;
                }

                if (MaxTextLength.Equals(key))
                {
                    // A value of 0 or less makes OCRProperty return an empty string.
                    m_nMaxTextLength = (int)value;
                }
            }
            catch (System.InvalidCastException)
            {
                //Give some consideration to set the value because it is not processed because the value is invalid

            }
        }    //public virtual void SetFilterProperty(String key,Object value){


        //Whether detection Ocr is B mode for A mode distinction
        public OCRMode DetectionMode
        {
            get     //Acquisition processing
            {
                return m_ocrMode;
            }
            set     //Property set processing
            {
                m_ocrMode = value;
            }
        }

        //Whether to detect the number
        public bool NumericCharacterEnabled
        {
            get     //Acquisition processing
            {
                return m_numericEnabled;
            }
            set     //Property set processing
            {
                m_numericEnabled = value;
            }
        }

        //Whether to detect a small size character
        public bool SmallAlphabetEnabled
        {
            get     //Acquisition processing
            {
                return m_smallAlphabetEnabled;
            }
            set     //Property set processing
            {
                m_smallAlphabetEnabled = value;
            }
        }

        //Whether to detect a large size character
        public bool CapitalAlphabetEnabled
        {
            get     //Acquisition processing
            {
                return m_capitalAlphabetEnabled;
            }
            set     //Property set processing
            {
                m_capitalAlphabetEnabled = value;
            }
        }

        //Whether to detect the symbol
        public bool SymbolEnabled
        {
            get     //Acquisition processing
            {
                return m_symbolAlphabetEnabled;
            }
            set     //Property set processing
            {
                m_symbolAlphabetEnabled = value;
            }
        }

        //Whether to detect all character types
        public bool AllCharacterTypeEnabled
        {
            get     //Acquisition processing
            {
                return m_allCharacterType;
            }
            set     //Property set processing
            {
                m_allCharacterType = value;
            }
        }

        // Whether to detect the whole page
        public bool DetectAllArea
        {
            get     // Acquisition processing
            {
                return m_detectAllArea;
            }
            set     // Property set processing
            {
                m_detectAllArea = value;
            }
        }

        // Prescribed detection range
        public global::DocumentCapture.Core.DcRectangleF TargetArea
        {
            get     // Acquisition processing
            {
                return m_targetRectangle;
            }
            set     // Property set processing
            {
                m_targetRectangle = value;
            }
        }
        #endregion
    }  //public class OcrAbFilter : IImageFilter

}
