/*
 * Reads polymorphic PageElement JSON with Json.NET: the whole object is buffered, its ClassName
 * string picks which concrete subclass to construct, and the serializer then fills that instance's
 * fields. Writing is not supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelnoTix
{
    /// <summary>
    /// Subclasses supply Create; ReadJson buffers the object into a JObject so the discriminator
    /// can be read before any instance exists.
    /// </summary>
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject obj);

        public override bool CanConvert(Type objectType)
        {
            // True for T itself and any type derived from it.
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            T target = Create(objectType, jObject);
            // The original reader has already been consumed by Load, so a fresh reader over the
            // buffered JObject is used to populate the instance.
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Calling this always throws, so this converter serves only deserialization.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Repeats ReadJson's steps; it is not a JsonConverter member, so Json.NET runs it only
        /// when code calls it directly.
        /// </summary>
        public virtual object ReadJsonCopy(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            T target = Create(objectType, jObject);
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }
    }


    public class PageElementConverter : JsonCreationConverter<PageElement>
    {
        protected override PageElement Create(Type objectType, JObject obj)
        {
            // If ClassName is absent the JObject indexer yields null and ToString throws.
            string value = obj["ClassName"].ToString();
            
            // Names match exactly and case-sensitively the ClassName each subclass sets in its
            // constructor; for example "TelnoTix.ArrowEnd" yields a new ArrowEnd that ReadJson
            // then populates.
            switch (value)
            {
                case "TelnoTix.TextBox":
                    return new TextBox();
                case "TelnoTix.BlockImage":
                    return new BlockImage();
                case "TelnoTix.PartsImage":
                    return new PartsImage();
                case "TelnoTix.ArrowStart":
                    return new ArrowStart();
                case "TelnoTix.ArrowEnd":
                    return new ArrowEnd();
                case "TelnoTix.RectTopLeft":
                    return new RectTopLeft();
                case "TelnoTix.RectBottomRigth":
                    return new RectBottomRigth();

            }

            // Any unrecognised name gives null.
            return null;
        }


        /// <summary>
        /// Same mapping as Create; the base ReadJson and ReadJsonCopy call Create, not this method.
        /// </summary>
        protected virtual PageElement CreateCopy(Type objectType, JObject obj)
        {
            string value = obj["ClassName"].ToString();

            switch (value)
            {
                case "TelnoTix.TextBox":
                    return new TextBox();
                case "TelnoTix.BlockImage":
                    return new BlockImage();
                case "TelnoTix.PartsImage":
                    return new PartsImage();
                case "TelnoTix.ArrowStart":
                    return new ArrowStart();
                case "TelnoTix.ArrowEnd":
                    return new ArrowEnd();
                case "TelnoTix.RectTopLeft":
                    return new RectTopLeft();
                case "TelnoTix.RectBottomRigth":
                    return new RectBottomRigth();
            }

            return null;
        }
    }
}
