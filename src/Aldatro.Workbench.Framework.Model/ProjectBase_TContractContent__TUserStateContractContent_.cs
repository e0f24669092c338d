/*
 * Bridges ProjectBase's untyped JObject contract content and typed classes. On load, the overrides
 * turn the JSON into TContractContent or TUserStateContractContent with Json.NET and pass it to
 * typed virtual hooks. On save, they serialize whatever the typed getters return. Subclasses
 * override only the typed hooks. The defaults do nothing on load and return null on save, so a
 * subclass without overrides contributes no content.
 */
using Newtonsoft.Json.Linq;

namespace Aldatro.Workbench.Framework.Model
{
    public class ProjectBase<TContractContent, TUserStateContractContent> : ProjectBase
        where TContractContent : class
        where TUserStateContractContent : class
    {
        protected override void InitializeFromContractContent(JObject jContent)
        {
            // A null JObject skips the typed hook entirely, so the hook is not called for an
            // absent payload.
            if (jContent == null)
                return;
            var content = jContent.ToObject<TContractContent>();
            InitializeFromTypedContractContent(content);
        }

        protected virtual void InitializeFromTypedContractContent(TContractContent content)
        {
        }

        protected override void InitializeUserStateFromContractContent(JObject jContent)
        {
            if (jContent == null)
                return;
            var content = jContent.ToObject<TUserStateContractContent>();
            InitializeFromTypedUserStateContractContent(content);
        }

        protected virtual void InitializeFromTypedUserStateContractContent(TUserStateContractContent contract)
        {
        }

        protected override JObject GetContractContent()
        {
            var content = GetTypedContractContent();
            // The null check keeps absent typed content as a null JObject instead of handing null
            // to JObject.FromObject.
            if (content == null)
                return null;
            return JObject.FromObject(content);
        }

        protected virtual TContractContent GetTypedContractContent()
        {
            return default(TContractContent);
        }

        protected override JObject GetUserStateContractContent()
        {
            var content = GetTypedUserStateContractContent();
            if (content == null)
                return null;
            return JObject.FromObject(content);
        }

        protected virtual TUserStateContractContent GetTypedUserStateContractContent()
        {
            return default(TUserStateContractContent);
        }
    }
}
