// Stand-in for Marvin.JsonPatch: the patch document is the served Microsoft.AspNetCore.JsonPatch one, under Marvin's name.
namespace Marvin.JsonPatch
{
    public class JsonPatchDocument<TModel> : Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<TModel> where TModel : class
    {
    }
}
