using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace CalviVel.Infrastructure
{
    // Lets a [FromBody] parameter (FinishKhi) be read from a plain HTML form post as well as from JSON:
    // each form field fills the model property of the same name.
    public class FormBodyInputFormatter : InputFormatter
    {
        public FormBodyInputFormatter()
        {
            SupportedMediaTypes.Add("application/x-www-form-urlencoded");
        }

        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
        {
            IFormCollection form = await context.HttpContext.Request.ReadFormAsync();
            object model = Activator.CreateInstance(context.ModelType);
            foreach (PropertyInfo p in context.ModelType.GetProperties().Where(p => p.CanWrite))
            {
                string key = form.Keys.FirstOrDefault(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase));
                if (key != null && !string.IsNullOrEmpty(form[key]))
                {
                    p.SetValue(model, TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(form[key]));
                }
            }
            return await InputFormatterResult.SuccessAsync(model);
        }
    }
}
