/*
 * One translated message that links a phrase and a language. Serialize flattens the nested
 * PhraseModel and LanguageModel into a single dictionary with keys such as phraseLabel and
 * languageLabel. Deserialize builds new nested objects from those keys and replaces the existing
 * ones instead of updating them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Mono.Data.Sqlite;



	public class TranslationModel : iJSON
	{
		public int translation_id;
		/// <summary>
		/// Both nested models start non-null, so callers can set phrase.label directly after
		/// construction.
		/// </summary>
		public PhraseModel phrase = new PhraseModel();
		public LanguageModel language = new LanguageModel();
		public string message = string.Empty;

        public IDictionary Serialize ()
        {
            IDictionary data = new Dictionary<string,object>();

            if(this.translation_id != 0) {
                data.Add("translation_id", this.translation_id);
            }

            if(this.phrase.phrase_id != 0) {
                data.Add("phrase_id", this.phrase.phrase_id);
            }

            if(!string.IsNullOrEmpty(this.phrase.label)) {
                data.Add("phraseLabel", this.phrase.label);
            }

            // isvalid is written in every case, which lets Deserialize read it without a default.
            data.Add("isvalid", (this.phrase.isvalid == false) ? 0 : 1);

            if(this.language.language_id != 0) {
                data.Add("language_id", this.language.language_id);
            }

            if(!string.IsNullOrEmpty(this.language.label)) {
                data.Add("languageLabel", this.language.label);
            }

            if(!string.IsNullOrEmpty(this.message)) {
                data.Add("message", this.message);
            }

            return data;
        }

        public void Deserialize(IDictionary data) {

            object translation_id = data.Contains("translation_id") ? data["translation_id"] : "0";
            object phrase_id = data.Contains("phrase_id") ? data["phrase_id"] : "0";
            object phraseLabel = data.Contains("phraseLabel") ? data["phraseLabel"] : string.Empty;
            // isvalid must be present, while the other keys fall back to 0 or empty: a dictionary
            // holding only isvalid = 0 gives ids of 0, empty labels and isvalid false.
            object isvalid = data["isvalid"];
            object language_id = data.Contains("language_id") ? data["language_id"] : "0";
            object languageLabel = data.Contains("languageLabel") ? data["languageLabel"] : string.Empty;
            object message = data.Contains("message") ? data["message"] : string.Empty;

            PhraseModel phrase = new PhraseModel
            {
                phrase_id = int.Parse(phrase_id.ToString()),
                label = phraseLabel.ToString(),
                isvalid = (isvalid.ToString() == "1") ? true : false
            };

            LanguageModel language = new LanguageModel
            {
                language_id = int.Parse(language_id.ToString()),
                label = languageLabel.ToString()
            };

            // Every parse has already run before this line, so a bad number throws and leaves this
            // object unchanged.
            this.translation_id = int.Parse(translation_id.ToString());
            this.phrase = phrase;
            this.language = language;
            this.message = message.ToString();

        }

    }
