using System;
using System.Collections.Generic;

namespace Meldaro.Models.Models.Interfaces
{
    /// <summary>
    /// For uploading the Custom Form Data to server. Has to be in the format of
    /// -> "Sections": [
    ///         {
    ///             "ID": "18",
    ///             "FieldDataItems": [
    ///                 {
    ///                         "ID": 135,
    ///                         "Type": "TEXT_FIELD",
    ///                         "Value": "text"
    ///                 }
    ///             ]
    ///         }
    ///     ]
    /// </summary>
    public interface ISectionDataItemUpload
    {
        /// <summary>
        /// Server ID of the section, not the local mobile ID.
        /// </summary>
        int ID { get; set; }
        List<IFieldDataItemUpload> FieldDataItems { get; set; }
    }
}
