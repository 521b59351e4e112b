/*
 * JSON shapes for model trim data read with Newtonsoft. ModelTrim maps each field through its
 * JsonProperty name, ModelTrimResponse holds the list, and ModelTrimResponseWrapper nests one
 * response object, not a list, under getModelTrimsResult, unlike the makes wrapper.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.NADA
{
    public class ModelTrim
    {
        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        [JsonProperty("modelID")]
        public string ModelID { get; set; }

        /// <summary>
        /// Elements are typed object, so Newtonsoft keeps each one as a primitive or a JSON token,
        /// just as it reads it.
        /// </summary>
        [JsonProperty("modelIDs")]
        public List<object> ModelIDs { get; set; }

        [JsonProperty("categoryID")]
        public string CategoryID { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }

        [JsonProperty("modelTypeID")]
        public int ModelTypeID { get; set; }

        [JsonProperty("modelType")]
        public string ModelType { get; set; }

        [JsonProperty("makeId")]
        public string MakeId { get; set; }

        [JsonProperty("makeName")]
        public string MakeName { get; set; }

        #region Xamarin only

        /// <summary>
        /// String conversion yields the model name for display.
        /// </summary>
        public override string ToString()
        {
            return ModelName;
        }

        #endregion

    }

    public class ModelTrimResponse
    {
        [JsonProperty("modelTrims")]
        public List<ModelTrim> ModelTrims { get; set; }
    }

    public class ModelTrimResponseWrapper
    {
        [JsonProperty("getModelTrimsResult")]
        public ModelTrimResponse Response { get; set; }
    }

}
