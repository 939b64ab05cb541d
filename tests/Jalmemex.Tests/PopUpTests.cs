/*
 * Checks that result popups queue up and show one at a time in a minimal Unity player. Two popups
 * are queued before the player runs, and the Steps script checks and dismisses them in turn, one
 * step per frame. The first popup is dismissed with Close and the second with Okay, and across
 * both exactly one callback runs.
 */
using System;
using System.Collections.Generic;
using TALMEDOR.Uplink;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Jalmemex.Tests
{
    public class PopUpTests
    {
        /// <summary>
        /// Host-side script that runs one step a frame after the popup visual's Update, and keeps
        /// a failed step's exception, which the player would only log.
        /// </summary>
        private class Steps : MonoBehaviour
        {
            public Queue<Action> steps;
            public Exception failure;

            void Update()
            {
                try
                {
                    // Runs the next step; any exception it throws is stored instead of escaping
                    // Update.
                    steps.Dequeue()();
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
                // Stops the player after the last step or the first failure, so no step runs on a
                // broken state and Player.Run can return.
                if (steps.Count == 0 || failure != null)
                {
                    Player.Stop();
                }
            }
        }

        [Fact]
        public void PopUpsShowOneAtATime()
        {
            AdvancedPackageManagerResultVisual visual = new AdvancedPackageManagerResultVisual
            {
                title = new Text(),
                message = new Text(),
                closeButton = new GameObject(),
                popup = new GameObject()
            };
            visual.popup.SetActive(false);
            int called = 0;
            // Passing true here gives the first popup a visible close button, as the first step
            // asserts; the second popup uses the default and has none.
            AdvancedPackageManagerResultVisual.MakePopUp("First", "one", () => called++, true);
            AdvancedPackageManagerResultVisual.MakePopUp("Second", "two", () => called++);

            Steps steps = new Steps { steps = new Queue<Action>(new Action[] {
                () =>
                {
                    // The title is shown upper-cased: "First" appears as "FIRST".
                    Assert.Equal("FIRST", visual.title.text);
                    Assert.True(visual.closeButton.activeSelf);
                    visual.Close();
                    Assert.False(visual.popup.activeSelf);
                },
                () =>
                {
                    Assert.Equal("SECOND", visual.title.text);
                    Assert.Equal("two", visual.message.text);
                    Assert.False(visual.closeButton.activeSelf);
                    Assert.True(visual.popup.activeSelf);
                    visual.Okay();
                },
                () => Assert.Equal(AdvancedPackageManagerResultVisual.PopUpState.Clean, visual.popupState)
            }) };
            Player.Run(visual, steps);

            // A failure caught inside Update surfaces here through the field, since the player
            // would only have logged it.
            Assert.Null(steps.failure);
            Assert.Equal(1, called);
        }
    }
}
