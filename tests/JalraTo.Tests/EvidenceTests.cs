/*
 * Drives the evidence gallery of a logged-in learner through the text screen, keeping the
 * gallery's view model to check its tiles while commands go to the screen. Evidence is created
 * through the add button's menu, and the details, upload and delete actions are reached through
 * unlabelled buttons found by their place relative to a labelled line. Results are checked against
 * the evidence data service taken from the app container and against the count of files in the
 * server folder under the temporary home. The attachments test builds two attachment view models
 * directly and calls their handlers as their page would.
 */
using System;
using System.IO;
using System.Linq;
using JalraTo.ViewModels;
using JalraTo.Views;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Ninject;
using Xunit;

namespace JalraTo.Tests
{
    /// <summary>
    /// Priya Shah's evidence: captured in her gallery, opened, uploaded to the server stand-in,
    /// deleted, and linked to one of her assessments.
    /// </summary>
    public class EvidenceTests : LoggedInHost
    {
        private EvidenceGalleryViewModel OpenGallery()
        {
            OpenDashboard("Priya Shah");
            Do("tap", "<Evidence>");
            // The gallery page's binding context is its view model, whose tile list the tests read
            // directly.
            return (EvidenceGalleryViewModel)WaitFor<EvidenceGalleryView>().BindingContext;
        }

        /// <summary>
        /// The nth unlabelled button below the line with the text, or above it: the tiles' come
        /// before the filters, then upload and add (or upload selected and clear).
        /// </summary>
        private void DoButton(string verb, string text, int nth, bool below = true)
        {
            // FindIndex gives -1 when no line has the text; Skip(-1) then keeps every line and
            // Take(-1) keeps none, and ElementAt throws when fewer than nth+1 buttons remain.
            var lines = Screen.Render().Split('\n').ToList();
            var at = lines.FindIndex(l => l.Contains(text));
            // Below "<All>" button 0 is upload and button 1 is add; above "<Photos>" button n
            // belongs to the nth tile.
            var line = (below ? lines.Skip(at) : lines.Take(at)).Where(l => l.Contains("<button>")).ElementAt(nth);
            Screen.Execute($"{verb} {line.Substring(0, 3).Trim()}");
            Screen.RunPending();
        }

        private void Answer(string button)
        {
            // The raw text is sent as the command, so it answers the open dialog by a button's
            // text or by the text typed into a prompt.
            Screen.Execute(button);
            Screen.RunPending();
        }

        private void Create(string what)
        {
            // Button 1 below the "<All>" filter is the add button, whose menu the answer then
            // picks from.
            DoButton("tap", "<All>", 1);
            Answer(what);
        }

        /// <summary>
        /// Records a clip; the prompt's answer names it, or "Delete" discards it.
        /// </summary>
        private void Record(string title)
        {
            WaitFor<AudioRecorderView>();
            // The first tap starts recording and the second stops it, after which the save prompt
            // is awaited.
            Do("tap", "<Record / Stop>");
            Do("tap", "<Record / Stop>");
            Until("Save audio recording");
            Answer(title);
        }

        /// <summary>
        /// Trashed evidence is excluded, so deleted evidence gives null; ID is the server's ID and
        /// stays 0 until an upload succeeds.
        /// </summary>
        private static Evidence Stored(Evidence evidence) => App.Container.Get<IEvidenceDataService>().GetEvidenceByMobileIDExcludeTrashed(evidence.MobileID);

        /// <summary>
        /// The folder does not exist until the first upload, so that case counts as zero files.
        /// </summary>
        private int FilesOnServer => Directory.Exists(Path.Combine(Home, "server", "evidence")) ? Directory.GetFiles(Path.Combine(Home, "server", "evidence")).Length : 0;

        [Fact]
        public void CapturedPhotoAndVideoShowUnderTheirFilters()
        {
            var gallery = OpenGallery();
            Create("Take Photo");
            Create("Take Video");
            Assert.Equal(2, gallery.EvidencesUI.Count);
            Assert.All(gallery.EvidencesUI, tile => Assert.Equal(201, tile.Evidence.UserID));

            // Each filter narrows the same tile list, so Audio leaves it empty when no recording
            // was made.
            Do("tap", "<Photos>");
            Assert.Equal(MimeCategory.Picture, Assert.Single(gallery.EvidencesUI).Evidence.MimeCategory);
            Assert.True(gallery.EvidencesUI[0].ShowPhoto);
            Do("tap", "<Videos>");
            Assert.Equal(MimeCategory.Movie, Assert.Single(gallery.EvidencesUI).Evidence.MimeCategory);
            Do("tap", "<Audio>");
            Assert.Empty(gallery.EvidencesUI);
        }

        [Fact]
        public void ChosenFilesOfTheSameNameKeepTheirOwnContent()
        {
            var gallery = OpenGallery();
            foreach (var text in new[] { "first", "second" })
            {
                // Both files are named notes.txt but sit in separate folders, which tests that the
                // second copy does not overwrite the first.
                var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Home, text)).FullName, "notes.txt");
                System.IO.File.WriteAllText(file, text);
                Create("Choose File");
                Answer(file);
            }

            Assert.True(Screen.RunUntil(() => gallery.EvidencesUI.Count == 2, TimeSpan.FromSeconds(10)));
            // Tile order is not fixed, so the contents are sorted before comparing.
            Assert.Equal(new[] { "first", "second" }, gallery.EvidencesUI.Select(tile => System.IO.File.ReadAllText(tile.Evidence.FullPath)).OrderBy(text => text));
        }

        [Fact]
        public void UploadFromTheDetailsStoresTheServersId()
        {
            var gallery = OpenGallery();
            Create("Take Photo");
            var evidence = gallery.EvidencesUI[0].Evidence;
            // Button 0 above the filters is the first tile, which opens its details; button 0
            // below the "Evidence" line then opens the action menu.
            DoButton("tap", "<Photos>", 0, false);
            WaitFor<EvidencePhotoDetailsView>();
            DoButton("tap", "Evidence", 0);
            Answer("Upload to Eportfolio");

            Assert.True(Screen.RunUntil(() => Stored(evidence).ID > 0, TimeSpan.FromSeconds(10)), Screen.Render());
            Assert.Equal(1, FilesOnServer);
            DoButton("tap", "Evidence", 0);
            // Once the evidence has a server ID, the menu no longer offers to upload it.
            Assert.DoesNotContain("Upload to Eportfolio", Screen.Render());
            Answer("Cancel");
        }

        /// <summary>
        /// A long press selects a tile: upload then sends that one. Upload with nothing selected
        /// sends the rest, but not a discarded recording, and nothing twice.
        /// </summary>
        [Fact]
        public void UploadSelectedThenAllSendsEachEvidenceOnce()
        {
            var gallery = OpenGallery();
            Create("Take Photo");
            Create("Take Video");
            Create("Record Audio");
            Record("Delete");
            WaitFor<EvidenceGalleryView>();
            var video = gallery.EvidencesUI.Single(tile => tile.Evidence.MimeCategory == MimeCategory.Movie).Evidence;

            // The hold goes to the video's own tile index, which selects it; selection shows the
            // upload-selected button and hides add.
            DoButton("hold", "<Photos>", gallery.EvidencesUI.IndexOf(gallery.EvidencesUI.Single(tile => tile.Evidence == video)), false);
            Assert.True(gallery.SyncVisible && !gallery.AddVisible);
            DoButton("tap", "<All>", 0);
            Assert.True(Screen.RunUntil(() => !gallery.Busy && Stored(video).ID > 0, TimeSpan.FromSeconds(10)), Screen.Render());
            // Only the selected video was sent, so one file.
            Assert.Equal(1, FilesOnServer);

            DoButton("tap", "<All>", 0);
            Assert.True(Screen.RunUntil(() => !gallery.Busy && gallery.EvidencesUI.All(tile => tile.ShowOnline), TimeSpan.FromSeconds(10)), Screen.Render());
            // With nothing selected the photo follows, giving two files; the discarded recording
            // never became a tile and is not sent.
            Assert.Equal(2, FilesOnServer);
            DoButton("tap", "<All>", 0);
            // A third upload finds nothing left and shows this message instead of sending again.
            Until("There is no evidence to upload");
            Answer("OK");
            Assert.Equal(2, FilesOnServer);
        }

        [Fact]
        public void DeletingTrashesTheEvidenceAndTheGalleryDropsIt()
        {
            var gallery = OpenGallery();
            Create("Take Photo");
            var evidence = gallery.EvidencesUI[0].Evidence;
            DoButton("tap", "<Photos>", 0, false);
            WaitFor<EvidencePhotoDetailsView>();
            DoButton("tap", "Evidence", 0);
            Answer("Delete from this app");
            // The first answer picks the menu entry, the second confirms the deletion.
            Answer("Delete");

            WaitFor<EvidenceGalleryView>();
            Assert.Empty(gallery.EvidencesUI);
            Assert.Null(Stored(evidence));
        }

        /// <summary>
        /// The attachments screen is driven as its page drives it. Two photos from the gallery
        /// are selected and linked, then a recording made from the screen is linked too; another
        /// assessment's attachments page opened earlier links neither.
        /// </summary>
        [Fact]
        public void SelectEvidenceLinksTwoItemsToAnAssessmentsAttachments()
        {
            OpenGallery();
            Create("Take Photo");
            Create("Take Photo");
            var appState = App.Container.Get<IAppStateHolder>();
            var assessment = App.Container.Get<IAssessmentUtilService>().GetAllPendingAssessments(appState.LoggedInUser, appState.SelectedUser).First();
            var links = App.Container.Get<IAssessmentDataService>();
            // Another assessment's attachments page, opened earlier, is still alive and subscribed.
            var other = App.Container.Get<IAssessmentUtilService>().GetAllSyncReadyAssessments(appState.LoggedInUser, appState.SelectedUser).First();
            appState.AssessmentDraft = new AssessmentDraft { Assessment = other };
            var earlier = new AssessmentAttachmentsViewModel();
            earlier.OnAppearing();
            // The null-conditional keeps a null result from throwing, and the same count is
            // compared at the end.
            var otherLinks = links.GetAssessmentEvidence(other.MobileID)?.Count;
            appState.AssessmentDraft = new AssessmentDraft { Assessment = assessment };
            var attachments = new AssessmentAttachmentsViewModel();
            attachments.OnAppearing();

            attachments.OnAddEvidenceButtonCommand();
            Screen.RunPending();
            Answer("Select");
            WaitFor<SelectEvidenceView>();
            // Each call taps the first line still showing "[ ]", so the second tap reaches a
            // different tile only if a checked box no longer shows "[ ]".
            Do("tap", "[ ]");
            Do("tap", "[ ]");
            Do("tap", "<Add selected>");
            WaitFor<EvidenceGalleryView>();
            // Returning to the gallery does not reload this view model, so OnAppearing is called
            // again as the page would.
            attachments.OnAppearing();
            Assert.Equal(2, attachments.EvidencesUI.Count);
            Assert.Equal(2, links.GetAssessmentEvidence(assessment.MobileID).Count);

            attachments.OnAddEvidenceButtonCommand();
            Screen.RunPending();
            Answer("Create");
            Answer("Record Audio");
            Record("Feedback from the site visit");
            // The recording made from the attachments screen is linked without calling OnAppearing
            // again.
            Assert.Equal(3, attachments.EvidencesUI.Count);
            Assert.Contains(attachments.EvidencesUI, tile => tile.Evidence.Description == "Feedback from the site visit");
            Assert.Equal(otherLinks, links.GetAssessmentEvidence(other.MobileID)?.Count);
            // Keeps the earlier view model alive to the end, so its subscription is still live
            // while the links are made.
            GC.KeepAlive(earlier);
        }

        [Fact]
        public void EvidenceOverTheOrganisationsLimitIsNotUploaded()
        {
            var gallery = OpenGallery();
            Create("Take Photo");
            var evidence = gallery.EvidencesUI[0].Evidence;
            // 100 × 1024 × 1024 = 104,857,600 bytes; it is stored so the upload reads the new
            // size.
            evidence.Size = 100L * 1024 * 1024;
            App.Container.Get<IEvidenceDataService>().InsertUpdateEvidence(evidence);
            DoButton("tap", "<Photos>", 0, false);
            WaitFor<EvidencePhotoDetailsView>();
            DoButton("tap", "Evidence", 0);
            Answer("Upload to Eportfolio");

            Until("The evidence size is above your organisations limit");
            Answer("Okay");
            // The upload is refused, so the server ID stays 0 and no file reaches the server
            // folder.
            Assert.Equal(0, Stored(evidence).ID);
            Assert.Equal(0, FilesOnServer);
        }
    }
}
