/*
 * Exposes the mail step through IAction and IXmlSerializable by passing every method, property and
 * XML read or write on to one MailActionSrvImpl object held by the wrapper. Recipients, subject,
 * body, size limit, files, id and name all live in that inner object. The wrapper itself only
 * fixes the XML root name and keeps its own list of progress subscribers.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Mivolix.Action;
using System.ComponentModel;
using Mivolix.DCPS.Mail;

namespace Mivolix.Mail
{
    /// <summary>
    /// XmlSerializer requires this root element name, and ActionFactory.Create loads saved files
    /// through it, so renaming it stops existing files from loading.
    /// </summary>
    [XmlRootAttribute("MailAction")]
    public class MailActionImpl : IAction, IXmlSerializable
    {
        /// <summary>
        /// Created together with the wrapper; every forwarded call and both XML directions work on
        /// this one object's state.
        /// </summary>
        MailActionSrvImpl instance = new MailActionSrvImpl();

        #region public functions

        public void AddRecipient(ContactInfo ci)
        {
            instance.AddRecipient(ci);
        }

        public void ClearRecipients()
        {
            instance.ClearRecipients();
        }

        public ContactInfo[] GetRecipients()
        {
            return instance.GetRecipients();
        }

        #endregion

        #region public properties

        public string Subject
        {
            get { return instance.Subject;}
            set { instance.Subject = value; }
        }

        public string Body
        {
            get { return instance.Body;}
            set { instance.Body = value; }
        }

        public int MaxTotalFileSize
        {
            get { return instance.MaxTotalFileSize;}
            set { instance.MaxTotalFileSize = value; }
        }

        public bool UseFileSizeLimitation
        {
            get { return instance.UseFileSizeLimitation;}
            set { instance.UseFileSizeLimitation = value; }
        }

        #endregion

        #region IAction interface

        public void AddFile(IFileInfo fileInfo)
        {
            instance.AddFile(fileInfo);
        }

        public bool Cancel()
        {
            return instance.Cancel();
        }

        public void DoAction()
        {
            instance.DoAction();
        }

        public Guid Id
        {
            get { return instance.Id;}
            set { instance.Id = value; }
        }

        public string Name
        {
            get { return instance.Name;}
            set { instance.Name = value; }
        }

        /// <summary>
        /// Holds the combined subscriber list; only the add and remove accessors below change it.
        /// </summary>
        private ProgressChangedEventHandler _ProgressChanged;

        public event ProgressChangedEventHandler ProgressChanged
        {
	        add {
		        instance.ProgressChanged += value;
		        ProgressChangedEventHandler handler = this._ProgressChanged;
		        ProgressChangedEventHandler handler2;
		        // Lock-free update: take a snapshot, build the new list from it, and publish it
		        // only if the field still holds that snapshot.
		        do {
			        handler2 = handler;
			        ProgressChangedEventHandler value2 = (ProgressChangedEventHandler)Delegate.Combine(handler2, value);
			        // CompareExchange returns the value it found; if another thread changed the
			        // field in the meantime, that value differs from the snapshot and the loop
			        // retries with it, so no concurrent subscription is lost.
			        handler = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>(ref this._ProgressChanged, value2, handler2);
		        }while ((handler != handler2));
	        }
	        remove {
		        instance.ProgressChanged -= value;
		        ProgressChangedEventHandler handler = this._ProgressChanged;
		        ProgressChangedEventHandler handler2;
		        do {
			        handler2 = handler;
			        // Delegate.Remove gives back the list as it was when the handler is not in it,
			        // so removing an unknown handler changes nothing.
			        ProgressChangedEventHandler value2 = (ProgressChangedEventHandler)Delegate.Remove(handler2, value);
			        handler = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>(ref this._ProgressChanged, value2, handler2);
		        }while ((handler != handler2));
	        }
        }


        public void Save(string fileName)
        {
            instance.Save(fileName);
        }

        public void SetParameter(string name, object value)
        {
            instance.SetParameter(name, value);
        }

        /// <summary>
        /// Has no setter; the value comes only from the inner object.
        /// </summary>
        public Guid TypeId
        {
            get { return instance.TypeId;}
        }


        #region XMLSerializable interface

        public XmlSchema GetSchema()
        {
            // Null is the usual IXmlSerializable answer; XmlSerializer uses ReadXml and WriteXml
            // instead of a schema.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            instance.ReadXml(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            instance.WriteXml(writer);
        }

        #endregion

        #endregion
    }
}
