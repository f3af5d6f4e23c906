/*
 * Turns a JSON payload into a model of categories that hold inputs, then answers lookups over
 * those inputs. GetInputsFromJsonPayload builds the model with a custom contract resolver and
 * ignores unknown JSON members. CheckForRenderableInputs hands the model back only when the
 * categories yield at least one renderable input. GetRenderableInputs caches its list on the first
 * call, so later changes to Categories do not show up in it. Key lookups differ: GetInputsByKey
 * compares lowercased keys, while FindInputByKey uses an ordinal case-insensitive match and
 * returns only the first hit.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class RootObject
    {
        /// <summary>
        /// Filled once by GetRenderableInputs and never reset in this class.
        /// </summary>
        private List<Input> _cachedRenderableInputs;

        public ObservableCollection<Category> Categories { get; set; }

        public Configuration Configuration { get; set; }

        /// <summary>
        /// Private, so outside code gets instances through GetInputsFromJsonPayload.
        /// </summary>
        private RootObject()
        {
            Categories = new ObservableCollection<Category>();
        }


        public bool IsValid()
        {
            ObservableCollection<Category> categories = Categories;
            if (categories == null) 
                return false;

            // An empty collection counts as valid, because All returns true when there are no
            // elements.
            return categories.All(c => c.IsValid);
        }

        /// <summary>
        /// Returns the position of the first category holding an input whose key matches the
        /// sender's key exactly, with case counted. It throws when there are no categories or when
        /// nothing matches.
        /// </summary>
        public int GetCategoryIndex(Input sender)
        {
            if (this.Categories == null || !this.Categories.Any())
            {
                throw new Exception("No categories were defined!");
            }

            for (int i = 0; i < this.Categories.Count; i++)
            {
                if (Categories[i].Inputs.Any(x => x.Key == sender.Key))
                {
                    return i;
                }
            }

            throw new Exception("Sender was not found on any Category!");
        }

        public List<T> GetInputsOfType<T>()
        {
            if (this.Categories != null && this.Categories.Any())
            {
                return this.Categories.SelectMany(c => c.Inputs.OfType<T>()).ToList();
            }
            // Returns an empty list rather than null when there are no categories.
            return new List<T>();
        }

        /// <summary>
        /// Returns this model or null, and logs any exception instead of throwing it.
        /// </summary>
        public RootObject CheckForRenderableInputs()
        {
            try
            {
                if (this.Categories == null || !this.Categories.Any())
                {
                    return null;
                }

                List<Input> inputs = GetRenderableInputs();
                if (inputs == null || !inputs.Any())
                {
                    return null;
                }

                return this;
            } catch (Exception ex)
            {
                Log.Error(ex, "RootObject:ValidateModel RootObject model validation failed");
                return null;
            }
        }

        public List<Input> GetRenderableInputs()
        {
            if (_cachedRenderableInputs == null)
            {
                if (this.Categories != null)
                {
                    _cachedRenderableInputs = this.Categories.SelectMany(c => c.GetRenderableInputs()).ToList();
                }
                else
                {
                    _cachedRenderableInputs = new List<Input>();
                }
            }
            return _cachedRenderableInputs;
        }


        public List<T> GetInputsByKey<T>(string searchKey) where T : Input
        {

            var collection = GetInputsOfType<T>(); 

            if (collection != null)
            {
                // Keys match regardless of case, so a searchKey of "code" finds an input keyed
                // "CODE".
                return collection.Where(x => x.Key.ToLower() == searchKey.ToLower()).ToList();
            }
            return null;
        }
        public static RootObject GetInputsFromJsonPayload(string jsonPayload)
        {
            try
            {
                RootObject model = null;

                if (string.IsNullOrEmpty(jsonPayload))
                {
                    model = null;
                }

                JsonSerializer serializer = new JsonSerializer()
                {
                    ContractResolver = new InputContractResolver(),
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                };


                using (var stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(jsonPayload)))
                {
                    using (var sr = new System.IO.StreamReader(stream))
                    {
                        // The as cast gives null when the payload is the JSON literal null.
                        model = serializer.Deserialize(sr, typeof(RootObject)) as RootObject;
                    }
                }

                return model;
            }
            catch (Exception e)
            {
                // Any parse failure is thrown again, with the original exception kept as the inner
                // exception.
                throw new Exception("Error parsing JSON for dynamic properties!", e);
            }
        }
        public Input FindInputByKey(string key)
        {
            if (this.Categories != null && this.Categories.Any())
            {
                // Categories are searched in collection order, so the first matching input wins.
                return Categories.SelectMany(c => c.Inputs.Where(i=>i.Key.Equals(key,StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
            }
            return null;
        }
    }
}
