/*
 * Stores one text per language id in a DEObjectData and falls back to the entry keyed
 * "defaultLanguage" when the requested language is missing. Because the protobuf contract covers
 * all fields, the private data field is serialized.
 */
using UnityEngine;
using System;

[Serializable]
[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllFields)]
public class DELocalizedString {
	private DEObjectData data = new DEObjectData();
	
	public DELocalizedString() {
	}
	
	public void Set(string languageId, string s) {
		data.SetString(languageId, s);
	}
	
	public string Get(string languageId) {
		if (data.ContainsKey(languageId)) {
			return data.GetString(languageId);
		}
		
		// Default language
		return data.GetString("defaultLanguage");
	}
	
	public string Get() {
		return Get(DELanguageSetting.CurrentLanguageId());
	}
}
