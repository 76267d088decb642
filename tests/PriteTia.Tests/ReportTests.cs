/*
 * Exercises the report-a-problem form from start to finish: location choice, field checks,
 * category choice, photo attachment with its type checks and three-photo cap, a bin request opened
 * from My Place, and validation rules called directly. Photos reach the app through
 * DeviceState.PhotoPath, which the Photo helper points at a fresh temp file before each pick.
 * OpenReport gives each test a phone already on the report page. Submitted reports are read back
 * from ApiState.Reports, where each test expects exactly one.
 */
using System;
using System.IO;
using System.Linq;
using PriteTia.Validation;
using PriteTia.ViewModels;
using PriteTia.Views;
using PriteTiaApi;
using StandIns;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>B16 report a problem, B16a its location, B16b its category.</summary>
    public class ReportTests
    {
        // A 1x1 PNG.
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>The device's photo: a file with these bytes and this name.</summary>
        private static string Photo(string name, byte[] bytes)
        {
            // A new GUID folder for each call keeps two photos with the same name apart and stops
            // files from earlier runs being picked up; the name itself is kept because the app
            // judges the file partly by it, as the .gif test shows.
            var path = Path.Combine(Path.GetTempPath(), "pritetia-tests", Guid.NewGuid().ToString("N"), name);
            // WriteAllBytes does not create folders, so the folder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static Phone OpenReport()
        {
            var phone = Phone.StartAtHome();
            phone.Tap("Report a problem");
            // Until waits because the navigation completes after the tap returns.
            phone.Until(() => phone.Page is ReportPage, "the report page");
            return phone;
        }

        [Fact]
        public void FilledReportReachesTheCouncilWithItsPhoto()
        {
            var phone = OpenReport();
            DeviceState.PhotoPath = Photo("pothole.png", Png);
            // The form starts unsubmittable; no "[Submit]" entry appears in the screen text until
            // every field, location included, passes.
            Assert.DoesNotContain("[Submit]", phone.Text);

            // "tap#1" is the first tappable element by position, which opens the location picker.
            phone.Tap("tap#1");
            phone.Until(() => phone.Page is EnterReportAddressPage, "the location picker");
            // Tapping a coordinate on the map picks that spot; the report later carries those same
            // four-decimal coordinates as text and the stub's street address.
            phone.Tap("-16.9016,145.7458");
            phone.Tap("Use this location");
            phone.Until(() => phone.Page is ReportPage, "the report page");
            phone.Type("NameReportEntry", "Jo Citizen");
            phone.Type("EmailReportEntry", "jo@example.com");
            phone.Tap("Category");
            phone.Tap("Pothole");
            phone.Type("CommentsReportEditor", "Deep hole");
            phone.Tap("Add photo");
            // Gallery returns the file set through DeviceState.PhotoPath above.
            phone.Tap("Gallery");
            phone.Tap("Submit");

            phone.See("Thanks!");
            var report = ApiState.Reports.Single();
            // The chosen category reaches the server as its id, not its name.
            Assert.Equal(("Jo Citizen", "jo@example.com", 101, "Deep hole"), (report.Name, report.Email, report.CategoryId, report.Comments));
            Assert.StartsWith("12 Smith Street", report.Address);
            Assert.Equal(("-16.9016", "145.7458"), (report.LatText, report.LonText));
            // The uploaded bytes must equal the picked file exactly.
            Assert.Equal(Png, report.Files.Single().Content);
        }

        [Fact]
        public void MistakesShowTheirRuleAndKeepSubmitOff()
        {
            var phone = OpenReport();
            var form = phone.ViewModel<ReportPageViewModel>();

            // Each bad value shows its message as soon as it is typed, with no submit needed.
            phone.Type("NameReportEntry", "R2-D2!");
            phone.See("Please enter a valid name.");
            phone.Type("EmailReportEntry", "jo@example");
            phone.See("Please enter a valid email address.");
            phone.Type("CommentsReportEditor", " ");
            phone.See("Please enter a comment.");
            phone.Tap("Category");
            // Opening the category picker and backing out without a choice counts as touching the
            // field, which brings up its message.
            phone.Back();
            phone.See("Please choose a category.");
            phone.Type("NameReportEntry", "Jo O'Neil");
            phone.Type("EmailReportEntry", "jo@example.com");
            phone.Type("CommentsReportEditor", "Broken");
            phone.Tap("Category");
            phone.Tap("Graffiti");

            // Once every value is valid, no "Please" message is left on screen.
            Assert.DoesNotContain("Please", phone.Text);
            Assert.False(form.CanSubmitForm); // the location is still untouched
            Assert.DoesNotContain("[Submit]", phone.Text);
        }

        [Fact]
        public void PhotosAreCheckedCappedAtThreeAndRemovable()
        {
            var phone = OpenReport();
            // The helper points the device at a new photo file and picks it from the camera.
            void AddPhoto(string name, byte[] bytes)
            {
                DeviceState.PhotoPath = Photo(name, bytes);
                phone.Tap("Add photo");
                phone.Tap("Camera");
            }

            // A .gif name is refused even though the bytes are a real PNG; the OK tap dismisses
            // the refusal.
            AddPhoto("photo.gif", Png);
            phone.Tap("OK"); // "Only JPG or PNG photos can be added."
            // A .jpg name whose bytes fail the content check is refused too, so both the name and
            // the content are checked.
            AddPhoto("photo.jpg", new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0 });
            phone.Tap("OK");
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46 };
            AddPhoto("a.jpg", jpeg);
            AddPhoto("b.png", Png);
            // One extra byte makes c.png differ from b.png, so the comparison after removal can
            // tell which photo went.
            AddPhoto("c.png", Png.Append((byte)0).ToArray());
            // Images is the view model's live collection, read again after the removal.
            var images = phone.ViewModel<ReportPageViewModel>().Images;
            // After three accepted photos the collection holds four entries, and the later check
            // skips the first, so the photos follow one leading entry.
            Assert.Equal(4, images.Count);
            phone.See("You can add up to 3 photos.");
            // At the cap, the Add photo button gives way to the note.
            Assert.DoesNotContain("Add photo", phone.Text);

            phone.Tap("tap#6"); // the newest photo
            phone.Until(() => phone.Page is ViewImagePage, "the photo viewer");
            // The viewer's first toolbar item removes the shown photo and returns to the form.
            phone.Tap("toolbar#1");

            phone.Until(() => phone.Page is ReportPage, "the report page");
            // The photos left are listed newest first, b.png then a.jpg, with c.png gone; OrgImage
            // still holds the original bytes.
            Assert.Equal(new[] { Png, jpeg }, images.Skip(1).Select(i => i.OrgImage));
            // Below the cap, the Add photo button comes back.
            phone.See("Add photo");
        }

        [Fact]
        public void BinRequestFromMyPlaceOffersBinCategoriesAndTheirNote()
        {
            // The report takes the saved place's address and position, so this test has no
            // location step.
            var phone = MyPlaceTests.AtMyPlace();
            phone.Tap("Request a bin repair or replacement");
            phone.Until(() => phone.Page is ReportPage, "the report page");
            phone.Tap("Category");
            // Only bin categories are offered here.
            Assert.DoesNotContain("Pothole", phone.Text);
            phone.Tap("Damaged or stolen bin");
            phone.Type("NameReportEntry", "Jo");
            phone.Type("EmailReportEntry", "jo@example.com");
            phone.Type("CommentsReportEditor", "Lid broken");
            phone.Tap("Submit");

            // After submitting, the chosen bin category's note is shown.
            phone.See("A replacement bin is delivered within 5 working days.");
            var report = ApiState.Reports.Single();
            Assert.Equal(106, report.CategoryId);
            // The latitude is compared to two decimal places.
            Assert.Equal(-16.90, report.Lat.Value, 2);
            Assert.StartsWith("12 Smith Street", report.Address);
        }

        [Fact]
        public void RuleBranchesTheFormDoesNotReach()
        {
            // Spaces around an address are accepted.
            Assert.True(new EmailRule<string>().Check(" jo.citizen@mail.example.org "));
            Assert.False(new EmailRule<string>().Check("jo@@example.com"));
            // Letters with diacritics and a space count as ordinary characters.
            Assert.True(new NoSpecialCharacterRule<string>().Check("Zoë Ngô"));
            var maxLength = new MaxLengthRule<string>(100);
            // The limit of 100 is inclusive, and null passes.
            Assert.True(maxLength.Check(new string('a', 100)) && maxLength.Check(null));
            Assert.False(maxLength.Check(new string('a', 101)));

            // Every broken rule is kept (the form shows the first), and a reset makes the field pristine again.
            var email = new ValidatableObject<string>();
            // The rules run in the order they are added, which is the order their messages appear
            // in Errors.
            email.Validations.Add(new IsNotNullOrWhiteSpaceRule<string> { ValidationMessage = "required" });
            email.Validations.Add(new EmailRule<string> { ValidationMessage = "invalid" });
            Assert.False(email.Validate());
            Assert.Equal(new[] { "required", "invalid" }, email.Errors);
            email.Reset();
            Assert.True(email.IsPristine && email.IsValid);
        }
    }
}
