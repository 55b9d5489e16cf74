/*
 * Language id and label, with Serialize skipping a zero id or empty label and Deserialize
 * defaulting missing keys to 0 and empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Mono.Data.Sqlite;

public class LanguageModel : iJSON
{
	public int language_id;
	public string label = string.Empty;

	public IDictionary Serialize ()
	{
		IDictionary data = new Dictionary<string,object>();
		
		if(language_id != 0) {
			data.Add("language_id", language_id);
		}
		
		if(!string.IsNullOrEmpty(label)) {
			data.Add("label", label);
		}
		
		return data;
	}
	
	public void Deserialize(IDictionary data) {

        object language_id = data.Contains("language_id") ? data["language_id"] : "0";
        object label = data.Contains("label") ? data["label"] : string.Empty;
        
        // The value goes through ToString before int.Parse, so a number or a numeric string both
        // work; anything else throws.
        this.language_id = int.Parse(language_id.ToString());
        this.label = label.ToString();

    }
}
