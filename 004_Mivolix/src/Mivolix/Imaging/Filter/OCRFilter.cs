using System;
using System.ComponentModel;
using System.Reflection;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.IO;
using Mivolix.Imaging.Filter;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// OCRFilter uses this to choose which engine handles processing, properties and results.
    /// </summary>
    public enum EngineMode
    {
        OcrAb,
        MultiLangugeOcr,
    }
    
    /// <summary>
    /// This facade sends every call either to the built-in OcrAbFilter or to a plug-in engine
    /// loaded from a DLL next to this assembly.
    /// </summary>
    public class OCRFilter : IImageFilter, IDisposable
    {
        
        #region local variable ////

        // Ocr engine of standard
        private OcrAbFilter m_ocrAbFilter;

        // Ocr which covered a plurality of languages
        private IImageFilter  m_ydOcrEngine;

        // Separate several engines
        private EngineMode m_engineMode;

        #endregion

        #region Constructor and destructor
        public OCRFilter()
        {
            m_engineMode = EngineMode.OcrAb;
            m_ocrAbFilter = new OcrAbFilter();
            // Progress from the inner engine is raised again as this filter's own event, with the
            // original sender kept.
            m_ocrAbFilter.ProgressChanged +=new ProgressChangedEventHandler(InternalProgressChanged);
            m_ydOcrEngine = null;
        }
        #endregion

        #region IDisposable member

        private void InternalProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.raise_ProgressChanged(sender,e);
        }

        private void ReleaseYdOcrEngine()
        {
            if (m_ydOcrEngine != null)
            {
                m_ydOcrEngine.ProgressChanged -= new ProgressChangedEventHandler(InternalProgressChanged);
                IDisposable disposable = m_ydOcrEngine as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                m_ydOcrEngine = null;
            }
        }

        // It is necessary to call dispose to cancel unless IImageFilter interface is used.
        // The filter needs to implement the dispose method to ensure the termination process is carried out.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both engines are disposed before their references are cleared, so a plug-in
                // engine gets a chance to release its resources.
                DisposeFilter();
            }
        }
        
        //Termination event : GC.SuppressFinalize(this) is called when the IDispose member is called
        public void Dispose()
        {
           this.Dispose(true);
           System.GC.SuppressFinalize(this);
        }
        
        private void DisposeFilter()
        {
            //Invoke it if there is a Dispose method in each object
            IDisposable disposable = m_ocrAbFilter as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }

            disposable = m_ydOcrEngine as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }

            // Release each filter
            if (m_ocrAbFilter != null)
            {
                m_ocrAbFilter = null;
            }
            if (m_ydOcrEngine != null)
            {
                m_ydOcrEngine = null;
            }
        }
        #endregion

        #region IImageFilter member///
        //Pixel calculation and reconstruction, this filter processes one pixel or one line unless independent implementation is notified.
        public virtual void ProcessImage(System.Drawing.Bitmap bmp)
        {
            // If multi-language mode is set but no engine was loaded, processing falls back to
            // OcrAbFilter.
            if (m_engineMode == EngineMode.MultiLangugeOcr)
            {
                if (m_ydOcrEngine != null)
                {
                    m_ydOcrEngine.ProcessImage(bmp);
                    return;
                }
            }

            m_ocrAbFilter.ProcessImage(bmp);
        }   //(ProcessImage)

        //Suspend the filter process
        public virtual void Cancel()
        {
        }


        //It will be called each time a notification of progress condition is sent.
        public virtual event ProgressChangedEventHandler ProgressChanged;

        //Implement progress condition notification event function
        //Regrettably, ProgressChanged cannot be overridden because GenerateEvent is set to false in FilterFactoryClass.cs
        protected virtual void raise_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler handler = ProgressChanged;
            if (!(handler == null))
            {
                handler(sender, e);
            }
        }
        #endregion //IImageFilter member
        
        #region implement of IImageFilter interface//
        
        //Note : PropertyCount and GetProperty are defined in the OcrAbFilter class and the YdOcrEngine class, but I will process it on the OCR side.
        public virtual IImageProperty GetProperty(int index)
        {
            //Obtain character string as a result of OCR and return the character string detection result property data defined in UI
            if (m_engineMode == EngineMode.MultiLangugeOcr)
            {
                if (m_ydOcrEngine != null)
                {
                    // Results come from the engine currently routed to, so they only match if the
                    // same routing was used for ProcessImage.
                    return m_ydOcrEngine.GetProperty(index);
                }
            }
            
            return m_ocrAbFilter.GetProperty(index);

        }


        //Set a filter property (Property to specify system)
        public virtual void SetFilterProperty(string key,object value)
        {
            // Determines whether to use the engine of standard.
            if (key == "EngineMode")
            {
                //Try and catch
                try
                {
                    // This branch is followed by a separate if rather than an else-if. For this
                    // value that is harmless, because the later tests do not match it.
                    if("NuanceMultiLanguageOcr" == (string)value)
                    {
                        // LoadFile resolves the plug-in DLL against this assembly's folder, not
                        // the working directory.
                        Assembly assem = Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NuOcrEngine.dll"));
                        if (assem != null)
                        {
                            // If CreateInstance returns null, the next line throws
                            // NullReferenceException, which is swallowed below. m_ydOcrEngine is
                            // then left null and the mode stays unchanged.
                            ReleaseYdOcrEngine();
                            m_ydOcrEngine = (IImageFilter)assem.CreateInstance("Mivolix.DocumentCapture.Engine.NuOCREngine");
                            // A previously loaded engine is unsubscribed and disposed before
                            // being replaced here.
                            m_ydOcrEngine.ProgressChanged += new ProgressChangedEventHandler(InternalProgressChanged);
                            m_engineMode = EngineMode.MultiLangugeOcr;
                        }
                    }
                    
                    if ("MultiLanguageOcr" == (string)value)
                    {
                        Assembly assem = Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "YdOcrEngine.dll"));
                        if (assem != null)
                        {
                            ReleaseYdOcrEngine();
                            m_ydOcrEngine = (IImageFilter)assem.CreateInstance("Mivolix.DocumentCapture.Engine.YdOCREngine");
                            m_ydOcrEngine.ProgressChanged += new ProgressChangedEventHandler(InternalProgressChanged);
                            m_engineMode = EngineMode.MultiLangugeOcr;
                        }
                   }
                   else if("OcrAb" == (string)value)
                   {
                        // Switching back keeps the loaded plug-in engine, so a later switch to
                        // multi-language without a successful load reuses it.
                        m_engineMode = EngineMode.OcrAb;
                   }
                }
                catch (Exception)
                {
                }
                // The EngineMode key is always consumed here and never forwarded to an engine.
                // Load failures leave the previous mode in place.
                return;
            }

            if (m_engineMode == EngineMode.MultiLangugeOcr)
            {
                if (m_ydOcrEngine != null)
                {
                    // Properties go only to the active engine. Values set while the other engine
                    // was active are not copied over.
                    m_ydOcrEngine.SetFilterProperty(key, value);
                    return;
                }
            }

            m_ocrAbFilter.SetFilterProperty(key, value);

        }

        //Return the number of property data that can be acquired publicly
        public virtual int PropertyCount
        {
            get
            {
                if (m_engineMode == EngineMode.MultiLangugeOcr)
                {
                    if (m_ydOcrEngine != null)
                    {
                        return m_ydOcrEngine.PropertyCount;
                    }
                }

                return m_ocrAbFilter.PropertyCount;
            }
        }


        //Filter ID (GUID text)
        public virtual Guid Id
        {
            get
            {
                Guid l_clId = new Guid("{DC4C0E85-53AE-4341-89FA-15BC977739AC}");
                return l_clId;
            }
        }
        #endregion


        // Acquires a filter acquired for uncontrolled code.
        public IImageFilter GetRawFilter()
        {
            if (m_engineMode == EngineMode.OcrAb)
            {
                return m_ocrAbFilter;
            }
            else
            {
                // In multi-language mode this can return null if no plug-in engine loaded.
                return m_ydOcrEngine;
            }
        }

    } //public class OCRFilter : IImageFilter

}
