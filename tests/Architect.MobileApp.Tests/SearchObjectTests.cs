/*
 * Checks how SearchObject turns its fields into the query string for the portal. Each set field
 * goes out under the server's key, typed text is percent-escaped, and dates become dd.MM.yyyy. A
 * comma list of document types becomes repeated keys, and paging is added even when nothing else
 * is set.
 */
using System;
using Architect.MobileApp.Models;
using Xunit;

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// The query that every document list and search sends to the portal.
    /// </summary>
    public class SearchObjectTests
    {
        [Fact]
        public void RequestStringHoldsEveryFilledFieldUnderItsServerKey()
        {
            // Traced: DocumentName goes out as Name, RegNumber as JdRegNumber and Text as
            // DocumentText. The time 14:30 is dropped from 05.03.2021, "A,B" splits into two
            // DocumentTypes keys, and PageSize=30 appears although it is never set.
            var search = new SearchObject
            {
                Block = "economy",
                Category = "taxes",
                NumberSearchType = 3,
                Number = "12",
                DocumentName = "закон",
                PublishDateFrom = new DateTime(2021, 3, 5, 14, 30, 0),
                RegNumber = "555",
                Text = "a&b #1+2",
                DocumentTypes = "A,B",
                Index = 2
            };

            // Typed values are escaped, so '&', '#', '+' and spaces reach the server as typed.
            Assert.Equal(
                "Block=economy&Category=taxes&NumberSearchType=3&Number=12&Name=%D0%B7%D0%B0%D0%BA%D0%BE%D0%BD"
                + "&PublishDateFrom=05.03.2021&JdRegNumber=555&DocumentText=a%26b%20%231%2B2&DocumentTypes=A&DocumentTypes=B"
                + "&Index=2&PageSize=30",
                search.GetRequestString());
        }

        [Fact]
        public void EmptySearchStillSendsPaging()
        {
            // A new object still sends NumberSearchType=0, and Index starts at 1, not 0.
            Assert.Equal("NumberSearchType=0&Index=1&PageSize=30", new SearchObject().GetRequestString());
        }
    }
}
