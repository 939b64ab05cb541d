/*
 * Checks the Event model built with Event.Builder. Every value is stored as a string attribute and
 * read back typed, and missing attributes read as defaults. The tests also cover modifier parsing,
 * how the event type follows the most specific id set, splitting the activity into its "::" parts,
 * data and its length, equality by Id, cloning through toBuilder, and writing events to a stream
 * and reading them back with EventEncoding.
 */
using System;
using PrileNia.VRHub.Client.EventModel;
using Xunit;

namespace PrileNia.VRHub.Client.Tests
{
    public class EventModelTests
    {
        [Fact]
        public void BuiltValuesReadBackTyped()
        {
            Guid id = Guid.NewGuid();
            Event evt = Event.NewEvent()
                .withActivity("entity::audio::created")
                .withWorldId(7)
                .withEntityId(8)
                .withCorrelationId("c1")
                .withModifier(EventModifier.PERSISTENT)
                .withAttribute("id", id.ToString())
                .Build();

            Assert.Equal("entity::audio::created", evt.Activity);
            Assert.Equal(7L, evt.WorldId);
            Assert.Equal(8L, evt.EntityId);
            Assert.Equal("c1", evt.CorrelationId);
            Assert.Equal(EventModifier.PERSISTENT, evt.Modifier);
            Assert.Equal(id, evt.Id);
            // The world id is kept as the string "7" in the raw attribute map and converted to
            // long when read.
            Assert.Equal("7", evt.Attributes.Values["worldId"]);
        }

        [Fact]
        public void MissingAttributesReadAsDefaults()
        {
            Event evt = Event.NewEvent().withActivity("ping").Build();

            Assert.False(evt.HasWorldId);
            Assert.Equal(0L, evt.WorldId);
            Assert.False(evt.HasId);
            // Without an "id" attribute, Id is Guid.Empty and HasId is false, so code that needs a
            // real id must check HasId first.
            Assert.Equal(Guid.Empty, evt.Id);
            Assert.Null(evt.CorrelationId);
            Assert.False(evt.HasModifier);
            // A missing modifier reads as TRANSIENT, the same value an unknown modifier text
            // gives.
            Assert.Equal(EventModifier.TRANSIENT, evt.Modifier);
        }

        [Fact]
        public void ActivityIsMandatory()
        {
            // Build rejects an event with no activity, even when other fields are set.
            Assert.Throws<ArgumentException>(() => Event.NewEvent().withWorldId(1).Build());
        }

        [Theory]
        [InlineData("persistent", EventModifier.PERSISTENT)]
        [InlineData("Volatile", EventModifier.VOLATILE)]
        [InlineData("unknown", EventModifier.TRANSIENT)]
        public void ModifierParsesIgnoringCase(string text, EventModifier expected)
        {
            Event evt = Event.NewEvent().withActivity("a").withAttribute("modifier", text).Build();

            Assert.Equal(expected, evt.Modifier);
        }

        [Fact]
        public void TypedAttributeConvertsOnReadAndDefaultsWhenMissing()
        {
            // The attribute reads key "count" and converts its string value to int. When the key
            // is missing, Get gives the default -1.
            Attribute<int> count = Attributes.CreateAttribute<int>(typeof(int), "count", "Count", -1);

            Assert.Equal(42, Event.NewEvent().withActivity("a").withAttribute("count", "42").Build().Attributes.Get(count));
            Assert.Equal(-1, Event.NewEvent().withActivity("a").Build().Attributes.Get(count));
        }

        [Theory]
        [InlineData(false, false, false, EventType.SYSTEM)]
        [InlineData(true, false, false, EventType.WORLD)]
        [InlineData(true, true, false, EventType.ENTITY)]
        [InlineData(true, true, true, EventType.COMPONENT)]
        public void TypeFollowsTheMostSpecificId(bool world, bool entity, bool component, EventType expected)
        {
            Event.Builder builder = Event.NewEvent().withActivity("a");
            if (world) builder.withWorldId(1);
            if (entity) builder.withEntityId(2);
            if (component) builder.withComponentId(3);

            // The type is taken from the deepest id set: world gives WORLD, world and entity give
            // ENTITY, all three give COMPONENT, and none gives SYSTEM.
            Assert.Equal(expected, builder.Build().Type);
        }

        [Theory]
        [InlineData("entity::audio::created", "entity::audio")]
        [InlineData("door::lock", "door")]
        [InlineData("authorize", "")]
        public void ActivityGroupsDropTheLastElement(string activity, string groups)
        {
            // The last "::" element is dropped. An activity with a single element, such as
            // "authorize", has the empty string as its groups.
            Assert.Equal(groups, Event.NewEvent().withActivity(activity).Build().GetActivityGroups());
        }

        [Fact]
        public void ActivityHelpersCompareThePartsOfTheActivity()
        {
            Event evt = Event.NewEvent().withActivity("entity::audio::created").Build();

            Assert.True(evt.isActivity("entity::audio::created"));
            // For "entity::audio::created", the category is the first part, the subcategory the
            // second, and the action the last.
            Assert.True(evt.isActivityCategory("entity"));
            Assert.True(evt.isActivitySubCategory("audio"));
            Assert.True(evt.isActivityAction("created"));
            Assert.False(evt.isActivityAction("deleted"));
        }

        [Fact]
        public void DataSetsTheDataLength()
        {
            byte[] bytes = { 1, 2, 3, 4 };

            Event whole = Event.NewEvent().withActivity("a").withData(bytes).Build();
            Assert.True(whole.HasData);
            Assert.Equal(4, whole.DataLength);
            Assert.Equal(4, whole.Data.Length);

            // withData(bytes, 2) keeps the 4-byte array but sets DataLength to 2. An empty array
            // counts as no data.
            Assert.Equal(2, Event.NewEvent().withActivity("a").withData(bytes, 2).Build().DataLength);
            Assert.False(Event.NewEvent().withActivity("a").withData(new byte[0]).Build().HasData);

            Event text = Event.NewEvent().withActivity("a").withTextData("hi").Build();
            // Text data sets the length from the text; "hi" gives 2.
            Assert.Equal(2, text.DataLength);
            Assert.Equal("hi", text.Data.Text);
        }

        [Fact]
        public void EventsAreEqualByIdOnly()
        {
            string id = Guid.NewGuid().ToString();

            // Equality compares only the Id, so events with different activities but the same id
            // are equal.
            Assert.Equal(Event.NewEvent().withActivity("a").withAttribute("id", id).Build(),
                Event.NewEvent().withActivity("b").withAttribute("id", id).Build());
            Assert.NotEqual(Event.NewEvent().withActivity("a").withAttribute("id", id).Build(),
                Event.NewEvent().withActivity("a").withAttribute("id", Guid.NewGuid().ToString()).Build());
        }

        [Fact]
        public void ToBuilderClonesAttributesAndData()
        {
            Event evt = Event.NewEvent()
                .withActivity("entity::audio")
                .withWorldId(7)
                .withCorrelationId("c1")
                .withAttribute("id", Guid.NewGuid().ToString())
                .withAttribute("custom", "x")
                .withData(new byte[] { 1, 2, 3 })
                .Build();

            // The clone keeps the activity, ids, correlation id, custom attributes and data, but
            // not the id. It gets its own attribute set, so adding an entity id to the clone
            // leaves the original without one.
            Event clone = evt.toBuilder().withEntityId(8).Build();

            Assert.Equal("entity::audio", clone.Activity);
            Assert.Equal(7L, clone.WorldId);
            Assert.Equal("c1", clone.CorrelationId);
            Assert.Equal("x", clone.Attributes.Values["custom"]);
            Assert.False(clone.HasId);
            Assert.Equal(new byte[] { 1, 2, 3 }, clone.Data.Value);
            Assert.Equal(3, clone.DataLength);
            Assert.Equal(8L, clone.EntityId);
            Assert.False(evt.HasEntityId);
        }

        [Fact]
        public void EventsTravelOnAStreamWithTheirData()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            // The note holds non-ASCII text to check that attribute strings survive encoding, and
            // two events written back to back must be read back one at a time.
            EventEncoding.Write(stream, Event.NewEvent().withActivity("a::b").withAttribute("note", "Grüße").withData(new byte[] { 1, 2, 3 }).Build());
            EventEncoding.Write(stream, Event.NewEvent().withActivity("c").Build());
            stream.Position = 0;

            Event first = EventEncoding.Read(stream);
            Assert.Equal("Grüße", first.Attributes.Values["note"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, first.Data.Value);
            Assert.Equal("c", EventEncoding.Read(stream).Activity);
            // Reading past the last event gives null rather than an exception.
            Assert.Null(EventEncoding.Read(stream));
        }
    }
}
