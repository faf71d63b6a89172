/*
 * Builds the query-string suffix that SendHttpRequest appends to a request's URL.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Meldaro.Api.QueryParams
{
     public class QueryParams
     {
         private readonly Dictionary<string , string> _params;
         
         public QueryParams()
         {
             _params = new Dictionary<string , string>();
         }

         public void Add(string key , object value)
         {
             // Stores value.ToString(); adding a key that is already present throws.
             _params.Add(key , value.ToString());
         }
         
         /// <summary>
         /// Pairs are joined in dictionary order, e.g. page=2 and size=10 give ?page=2&amp;size=10;
         /// with no pairs the result is empty, so nothing is appended.
         /// </summary>
         public override string ToString()
         {
             if (!_params.Any())
             {
                 return string.Empty;
             }

             var queryParams = _params.Select(pair => $"{pair.Key}={pair.Value}");

             return $"?{String.Join("&" , queryParams)}";
         }
    }
}
