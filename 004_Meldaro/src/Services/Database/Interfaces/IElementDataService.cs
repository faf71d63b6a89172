/*
 * Declares storage and lookup of Element records: a batch insert tied to one unit mobile ID, and
 * reads by element ID, element mobile ID or unit mobile ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IElementDataService
    {
        void InsertElements(IList<Element> elements, int unitMobileID);

        Element GetElementByElementMobileID(int elementMobileID);

        Element GetElementByElementID(int elementID);

        List<Element> GetElementsByUnitMobileID(int unitMobileID);
    }
}
