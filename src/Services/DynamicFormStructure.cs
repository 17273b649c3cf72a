/*
 * Loads a named form's definition through AppService and fills four public dictionaries: field
 * attribute objects, section key/value pairs, popup list items and mobile settings. Parse fetches
 * the structure text, then populates fields, sections, lists and settings in that order, so it
 * must be awaited before those dictionaries are read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using norvinia.Model;

namespace norvinia.Services
{
    public class DynamicFormStructure
    {
        private AppService appService;

        public Dictionary<string, JObject> Fields = new Dictionary<string, JObject>();

        public Dictionary<string, string> Sections = new Dictionary<string, string>();

        public Dictionary<string, ObservableCollection<PopupListItem>> Lists = new Dictionary<string, ObservableCollection<PopupListItem>>();

        public Dictionary<string, string> Settings = new Dictionary<string, string>();

        public DynamicFormStructure(AppService appService) { 
            this.appService = appService;
        }
        
        /// <summary>
        /// The fields, lists and mobile properties must be JSON objects and sections a JSON array.
        /// </summary>
        public async Task Parse(string formName)
        {
            dynamic structure;
            structure = JsonConvert.DeserializeObject<dynamic>(await this.GetStructure(formName));
            
            // parse the fields
            this.AddFields(structure.fields);

            // field set / grouping display
            this.AddSections(structure.sections);

            // select type data sources
            this.AddLists(structure.lists);

            // misc parameters
            this.AddSettings(structure.mobile);

        }
        

        private void AddFields(JObject fields)
        {
            
            foreach (KeyValuePair<string, JToken> attribute in fields)
            {
                string name = attribute.Key;
                // A field whose value is not a JSON object is stored as null.
                JObject attributes = attribute.Value as JObject;
                // Fields, sections and lists keep the first entry seen for a key, so a later Parse
                // cannot overwrite it.
                if (!this.Fields.ContainsKey(name))
                {
                    this.Fields.Add(name, attributes);
                }
            }
        }

        private void AddSections(JArray sections)
        {
            foreach (dynamic section in sections)
            {
                string key = section["key"].ToString();
                string value = section["value"].ToString();
                if (!this.Sections.ContainsKey(key))
                {
                    this.Sections.Add(key, value);
                }
            }
        }

        private void AddLists(JObject lists)
        {
            foreach (KeyValuePair<string, JToken> list in lists)
            {
                string key = list.Key;
                JArray items = list.Value as JArray;
                ObservableCollection<PopupListItem> popupList = new ObservableCollection<PopupListItem>();
                foreach (dynamic item in items)
                {
                    // An entry such as "3::Red" gives d = "Red", and "Red" alone stays "Red". A
                    // value with two separators, "a::b::c", splits into three parts and falls back
                    // to "a".
                    string[] fields = item["d"].ToString().Split("::");
                    string name = fields.Length == 2 ? fields[1] : fields[0];
                    popupList.Add(new PopupListItem() { c = item["c"].ToString(), d = name });
                }
                // The list is built even when the key already exists, and it is then discarded.
                if (!this.Lists.ContainsKey(key))
                {
                    this.Lists.Add(key, popupList);
                }
            }
        }
        

        private void AddSettings(JObject mobilePreferences)
        {

            foreach (KeyValuePair<string, JToken> preference in mobilePreferences)
            {
                string key = preference.Key;
                string value = preference.Value.ToString();
                // Unlike the other collections, a repeated settings key makes Dictionary.Add throw
                // ArgumentException.
                this.Settings.Add(key, value);
            }
        }


        private async Task<string> GetStructure(string formName)
        {
            // Single quotes are doubled and the name is wrapped in quotes, so O'Brien is sent as
            // 'O''Brien' and a null name as ''.
            var results = await this.appService.GetResults("device_App_FormStructure_210", $"'{formName?.Replace("'", "''")}'");
            // Only the first row is used. An empty result gives null here, and reading contents
            // then throws.
            dynamic resultSet = JsonConvert.DeserializeObject<IEnumerable<JObject>>(results).FirstOrDefault<JObject>();
            return resultSet.contents.ToString();
        }


    }
}
