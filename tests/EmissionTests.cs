/*
 * Checks the values Emission derives from its constructor arguments: a title cleaned for use in
 * file names, a culture-dependent ToString, and flags telling which addresses hold something.
 * Every case builds its Emission through Make.
 */
using System.Globalization;
using System.Threading;
using CanaillePlus.Business;
using Xunit;

namespace CanaillePlus.Tests
{
    public class EmissionTests
    {
        private static Emission Make(string titre, string urlBasDebit, string urlHautDebit, string urlHD)
        {
            // Only the title and the three addresses vary between cases; every other argument is
            // fixed, including a subtitle padded with spaces.
            return new Emission("2026-12-02", "20:30:00", titre, urlBasDebit, urlHautDebit, urlHD, 0, 0, 0, "", "", " Sans HD ");
        }

        [Fact]
        public void Titre_replaces_the_characters_forbidden_in_file_names()
        {
            // Each of the nine characters \ / : * ? " < > | becomes a hyphen, and the outer spaces
            // are trimmed.
            Assert.Equal("A-B-C-D-E-F-G-H-I-J", Make(" A\\B/C:D*E?F\"G<H>I|J ", "", "", "").Titre);
        }

        [Fact]
        public void ToString_joins_the_title_and_the_short_date_without_slashes()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // ToString uses the current culture's short date; fr-FR puts the day first and uses
            // slashes, which then become hyphens like the slash in the title.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.Equal("Le gardien 2-3_02-12-2026", Make("Le gardien 2/3", "", "", "").ToString());
            }
            finally
            {
                // Restores the culture so later tests on this thread do not run under fr-FR.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Url_flags_are_false_for_empty_or_blank_addresses()
        {
            // The first address is padded but not blank, so its flag is true; the empty one and
            // the whitespace-only one both give false.
            var emission = Make("Titre", " rtmp://127.0.0.1/vod/emission.flv ", "", "   ");

            Assert.True(emission.GotABDUrl);
            Assert.False(emission.GotAHDUrl);
            Assert.False(emission.GotAHD4Url);
        }
    }
}
