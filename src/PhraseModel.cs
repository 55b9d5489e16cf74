/*
 * Phrase with id, label and validity flag. Serialize drops a zero id or empty label but always
 * writes isvalid as 0 or 1, which Deserialize reads back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Mono.Data.Sqlite;



	public class PhraseModel : iJSON
	{
		public int phrase_id;
		public string label = string.Empty;
		public bool isvalid;

        public IDictionary Serialize ()
        {
            IDictionary data = new Dictionary<string,object>();
            
            if(this.phrase_id != 0) {
                data.Add("phrase_id", this.phrase_id);
            }
            
            if(!string.IsNullOrEmpty(this.label)) {
                data.Add("label", this.label);
            }
            
            data.Add("isvalid", (this.isvalid == false) ? 0 : 1);
            
            return data;
        }

    public void Deserialize(IDictionary data) {

        object phrase_id = data.Contains("phrase_id") ? data["phrase_id"] : "0";
        object label = data.Contains("label") ? data["label"] : string.Empty;
        // Unlike the other keys, isvalid gets no default. Only a value whose string is exactly "1"
        // reads as true, so 1 or "1" works but true does not.
        object isvalid = data["isvalid"];

        this.phrase_id = int.Parse(phrase_id.ToString());
        this.label = label.ToString();
		this.isvalid = (isvalid.ToString() == "1") ? true : false;

    }

}
