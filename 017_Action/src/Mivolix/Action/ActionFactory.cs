/*
 * Recreates saved open-folder actions. It accepts only the one TypeId taken from
 * LoadActionDefine.OpenFolderId and deserializes the named settings file into an
 * OpenFolderActionImpl, whose ReadXml fills in the fields. Create checks the type through the
 * virtual IsSupportedType, so an override of that method also changes what Create accepts.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using Mivolix.Action.OpenFolder;

namespace Mivolix.Action
{
    public class ActionFactory : IActionFactory
    {
        private readonly Guid openFolderTypeId = new Guid(LoadActionDefine.OpenFolderId);
        public ActionFactory()
        {
        }
        /// <summary>
        /// このファクトリが、指定したTypeIdのAction作成に対応しているかどうかを取得する
        /// </summary>
        /// <param name="typeId">チェックするTypeId</param>
        /// <returns>対応している場合true</returns>
        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == openFolderTypeId;
        }

        /// <summary>
        /// 指定したTypeIdのActionを作成する
        /// </summary>
        /// <param name="typeId">作成するActionのTypeId</param>
        /// <param name="fileName">作成するActionの元になるファイル名</param>
        /// <returns>作成したAction</returns>
        public virtual IAction Create(Guid typeId, string fileName)
        {
            // An unsupported TypeId yields null rather than an exception, so callers must check
            // the result.
            if (IsSupportedType(typeId) == false)
            {
                return null;
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(OpenFolderActionImpl));

            // A missing file makes StreamReader throw, and the reader is closed even when
            // deserialization fails.
            using (StreamReader file = new StreamReader(fileName))
            {
                return (OpenFolderActionImpl)xmlSerializer.Deserialize(file);
            }
        }

        /// <summary>
        /// 対応しているTypeIdの一覧を取得する
        /// </summary>
        /// <returns>対応しているTypeIdの一覧</returns>
        public Guid[] GetSupportedTypeId()
        {
            // A new array on each call keeps callers from altering the factory's state.
            Guid[] typeIds = new Guid[1];
            typeIds[0] = openFolderTypeId;
            return typeIds;
        }
    }
}
