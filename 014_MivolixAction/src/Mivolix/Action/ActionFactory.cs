/*
 * Recreates print actions from saved settings files. IsSupportedType and GetSupportedTypeId
 * advertise one GUID, the same one PrintActionImpl returns as TypeId, and Create turns a file
 * written by PrintActionImpl.Save back into an action.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Mivolix.Action
{
	/// <summary>
	/// 印刷アクションファクトリのインプリメント
	/// </summary>
	/// <remarks>
	/// IActionFactoryを実装しています。
	/// 
	/// このDLLでサポートするIActionオブジェクトのGuid
	/// {4BC1135B-AFE0-483f-8B86-1F5DA1314D55}
	/// を保持しています。
	/// </remarks>
	public class ActionFactory : IActionFactory
	{
		/// <summary>
		/// このDLLでサポートするIActionオブジェクトのGuid(Private)
		/// </summary>
		readonly Guid actionImpl = new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ActionFactory()
		{
		}

		/// <summary>
		/// 引数のGuidのオブジェクトを生成可能か
		/// </summary>
		/// <param name="typeId">問い合わせるIActionオブジェクトのGuid</param>
		/// <returns>Guidが同じならtrue</returns>
		public virtual Boolean IsSupportedType(Guid typeId)
		{
			return (typeId == actionImpl);
		}

		/// <summary>
		/// IActionオブジェクトを生成する
		/// </summary>
		/// <param name="typeId">IActionオブジェクトのGuid</param>
		/// <param name="fileName">IActionの設定ファイルのパス</param>
		/// <returns>IActionオブジェクト</returns>
		public virtual IAction Create(Guid typeId, string fileName)
		{
			// An unknown type id yields null rather than an exception.
			if (!IsSupportedType(typeId)) {
				return null;
			}

			// Deserializing runs PrintActionImpl.ReadXml; a missing file or malformed XML throws
			// to the caller.
			XmlSerializer serializer = new XmlSerializer(typeof(Mivolix.Action.Print.PrintActionImpl));
			using (StreamReader sr = new StreamReader(fileName))
			{
				return (Mivolix.Action.Print.PrintActionImpl)serializer.Deserialize(sr);
			}
		}

		/// <summary>
		/// このDLLでサポートするIActionオブジェクトのGuidを返します
		/// </summary>
		/// <returns>対応しているIActionオブジェクトのGuid</returns>
		public Guid[] GetSupportedTypeId()
		{
			Guid[] actions = new Guid[1];
			actions[0] = actionImpl;
			return actions;
		}
	}
}
