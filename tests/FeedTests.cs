/*
 * Runs EmissionManager and DetectNewVersion over HTTP against a local feed server and a temporary
 * file. The expected subtitles, address flags, title and update address all come from what that
 * server serves, so these tests fail if it is not running or its content changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CanaillePlus.Business;
using Xunit;

namespace CanaillePlus.Tests
{
    /// <summary>Against the feed stand-in of stubs/feed, started by tests/run.</summary>
    public class FeedTests
    {
        [Fact]
        public void A_show_lists_its_rtmp_videos_in_order_and_raises_one_event_each()
        {
            // Takes the first show configured in App.config and builds its search address.
            string show = ParamsManager.GetEmissions().Keys.First();
            var manager = new EmissionManager(ParamsManager.GetSearchURL(show));
            var received = new List<object>();
            // The handler records the sender, so the final assertion checks that each event
            // carries the Emission itself, in the same order as the returned list.
            manager.EmissionReceivedEvent += (sender, e) => received.Add(sender);

            var emissions = manager.GetEmissions().ToList();

            // These three videos cover all address combinations: the first has every address, the
            // second lacks only the HD4 one, and the third has only the low-rate one.
            Assert.Equal(new[] { "La tempête", "Sans HD", "Bas débit seul" }, emissions.Select(em => em.SousTitre));
            Assert.Equal(new[] { true, false, false }, emissions.Select(em => em.GotAHD4Url));
            Assert.Equal(new[] { true, true, false }, emissions.Select(em => em.GotAHDUrl));
            // The title joins the show name and the subtitle, with its forbidden characters turned
            // into hyphens.
            Assert.Equal("Les Nuits du Phare - -Le gardien- 2-3 -", emissions[1].Titre);
            Assert.Equal(emissions.Cast<object>(), received);
        }

        [Fact]
        public void The_update_check_finds_the_newer_version_and_its_address()
        {
            Assert.True(DetectNewVersion.NewVersionExist());
            Assert.Equal("http://127.0.0.1:8642/telechargement", DetectNewVersion.GetUrlInFile());
        }

        [Fact]
        public void A_feed_that_cannot_be_read_or_loaded_gives_the_programs_errors()
        {
            // Nothing answers on port 1, so the constructor itself throws; Assert.Throws requires
            // the exact Exception type, not a subclass.
            var notAnswering = Assert.Throws<Exception>(() => new EmissionManager("http://127.0.0.1:1/recherche/x"));
            Assert.Equal("Erreur durant l'initialisation du fichier XML !", notAnswering.Message);

            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<FLUX><VIDEO><MEDIA><VIDEOS><BAS_DEBIT>rtmp://127.0.0.1/vod/emission.flv</BAS_DEBIT></VIDEOS></MEDIA></VIDEO></FLUX>");
            // The file loads, but its VIDEO holds only a low-rate address, so the error comes from
            // GetEmissions, with detail after the fixed prefix.
            var noInfos = Assert.Throws<Exception>(() => new EmissionManager(new Uri(file).AbsoluteUri).GetEmissions());
            Assert.StartsWith("Erreur durant le chargement du fichier XML : ", noInfos.Message);
            File.Delete(file);
        }
    }
}
