/*
 * Fills in the feedback form reached from the menu and from the address search, and checks
 * validation, the thank-you state and what the server stored. Stored feedback is read from
 * ApiState.Feedback, which must hold exactly one entry.
 */
using System.Linq;
using PriteTia.Views;
using PriteTiaApi;
using Xunit;

namespace PriteTia.Tests
{
    /// <summary>B17 feedback to council.</summary>
    public class FeedbackTests
    {
        [Fact]
        public void FeedbackFromTheMenuIsCheckedSentAndThanked()
        {
            var phone = Phone.StartAtHome();
            phone.Tap("MenuButton");
            phone.Tap("Feedback to Council");
            phone.Until(() => phone.Page is FeedbackPage, "the feedback page");

            // This address is refused as typed, and Submit then sends nothing.
            phone.Type("FbEmailEditor", "jo@example");
            phone.See("Please enter a valid email address.");
            phone.Type("FbMessageEditor", "Love the new bins");
            phone.Tap("Submit");
            Assert.Empty(Phone.Requests("POST", "/feedback"));
            phone.Type("FbEmailEditor", "jo@example.com");
            phone.Tap("Submit");

            phone.See("Thanks!");
            // Once sent, the Submit button is gone, so the same feedback cannot go twice.
            Assert.DoesNotContain("[Submit]", phone.Text);
            // Single fails if the two Submit taps stored more or fewer than one entry.
            var feedback = ApiState.Feedback.Single();
            Assert.Equal(("jo@example.com", "Love the new bins"), (feedback.Email, feedback.Message));
        }

        [Fact]
        public void AnAddressNotFoundLeadsToFeedback()
        {
            var phone = Phone.Start();
            phone.Tap("Skip");
            phone.Tap("Set up My Place");
            // With no matching address, the search offers a contact Council link that leads to the
            // form.
            phone.Type("search#1", "Nowhere Lane");

            phone.Tap("contact Council");

            phone.Until(() => phone.Page is FeedbackPage, "the feedback page");
        }
    }
}
