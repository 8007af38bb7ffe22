/*
 * Checks what ParamsManager reads from App.config: the show list in its order, each show's value,
 * and how a term and a quoted value are turned into strings.
 */
using System.Linq;
using Xunit;

namespace CanaillePlus.Tests
{
    public class ParamsManagerTests
    {
        [Fact]
        public void GetEmissions_gives_the_shows_of_App_config_for_the_show_list()
        {
            var emissions = ParamsManager.GetEmissions();

            Assert.Equal(new[] { "Les Nuits du Phare", "Cuisine de Minuit", "Le Club des Marmottes" }, emissions.Keys.ToArray());
            Assert.Equal("phare", emissions["Les Nuits du Phare"]);
        }

        [Fact]
        public void GetUrlWithQuote_quotes_the_value_and_escapes_its_quotes()
        {
            // The inner quote becomes backslash-quote and the whole value is wrapped in quotes;
            // null gives just the two quotes.
            Assert.Equal("\"a\\\"b c\"", ParamsManager.GetUrlWithQuote("a\"b c"));
            Assert.Equal("\"\"", ParamsManager.GetUrlWithQuote(null));
        }

        [Fact]
        public void GetSearchURL_appends_the_term_to_the_SearchURL_setting()
        {
            // The term is appended as is, spaces unencoded.
            Assert.Equal("http://127.0.0.1:8642/recherche/Cuisine de Minuit", ParamsManager.GetSearchURL("Cuisine de Minuit"));
        }
    }
}
