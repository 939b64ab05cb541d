using System;
using System.Collections.Generic;
using System.Text;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.VRHub.Client.EventModel
{
	/// <summary>
	/// An event is a message send between clients via the VR Hub. 
	/// Events are the only way to influence clients' systems. That
	/// means all changes need to be send via events. A special type of
	/// system events are component and entity events. They can be used
	/// to create entities and components. Component events are only
	/// send around if there is at least one <code>ComponentEventHandler</code>
	/// component for component type <code>Component</code> which can handle
	/// that event. Each <code>Event</code> instance needs to have an activity
	/// name assigned. The activity namespace is hierarchical and works similar
	/// to Java package names.
	/// </summary>
	public partial class Event
	{
		/*
		 * Static attribute objects used for specifying events.
		 */
		private static string[] DOUBLE_COLON = new string[] { "::" };

		/// <summary>
		/// OPTIONAL attribute for signalling event correlation to component.
		/// </summary>
		public static readonly Attribute<string> CORRELATION_ID = Attributes.CreateAttribute<string>(typeof(string), "correlationId", "Correlation id");

		/// <summary>
		/// OPTIONAL attribute to identify a world.
		/// </summary>
		public static readonly Attribute<long> WORLD_ID = Attributes.CreateAttribute<long>(typeof(long), "worldId", "World id");

		/// <summary>
		/// OPTIONAL attribute to identify an entity. 
		/// </summary>
		public static readonly Attribute<long> ENTITY_ID = Attributes.CreateAttribute<long>(typeof(long), "entityId", "Entity id");

		/// <summary>
		/// OPTIONAL attribute to identify a component.
		/// </summary>
		public static readonly Attribute<long> COMPONENT_ID = Attributes.CreateAttribute<long>(typeof(long), "compId", "Component id");

		/// <summary>
		/// OPTIONAL attribute for event identification.
		/// </summary>
		public static readonly Attribute<Guid> ID = Attributes.CreateAttribute<Guid>(typeof(Guid), "id", "Id");

		/// <summary>
		/// OPTIONAL attribute for event identification.
		/// </summary>
		public static readonly Attribute<long> CASE_ID = Attributes.CreateAttribute<long>(typeof(long), "caseId", "Case id");

		/// <summary>
		/// MANDATORY attribute for defining the type of the event. The activity is defined with java package notation. E.g.
		/// 
		/// <code>vrhub.system.event.location.world.leave</code>
		/// </summary>
		public static readonly Attribute<string> ACTIVITY = Attributes.CreateAttribute<string>(typeof(string), "activity", "Activity");

		/// <summary>
		/// OPTIONAL attribute for defining a UTC timestamp in <code>DateTimeSpan.FromTicks(DateTime.Now.Ticks).TotalMilliseconds</code> format.
		/// </summary>
		public static readonly Attribute<long> TIMESTAMP = Attributes.CreateAttribute<long>(typeof(long), "timestamp", "Timestamp");

		/// <summary>
		/// MANDATORY attribute for defining the modifier of the event as defined by the <code>EventModifier</code> enum.
		/// </summary>
		public static readonly Attribute<string> MODIFIER = Attributes.CreateAttribute<string>(typeof(string), "modifier", "Modifier");

		/// <summary>
		/// OPTIONAL attribute for defining an event a time budget in milliseconds that is used for event processing from processing in VR Hub to processing
		/// of the event message in targeted component(s).
		/// 
		/// Only transient and persistent events are taken into account by evaluating this attribute.
		/// </summary>
		public static readonly Attribute<int> QOS_LATENCY_BUDGET = Attributes.CreateAttribute<int>(typeof(int), "qosLatencyBudget", "QOS latency budget");

		/// <summary>
		/// OPTIONAL attribute for defining an event backlog size which indicates the number of pending tasks to be processed when using dynamic
		/// event processing.
		/// </summary>
		public static readonly Attribute<int> MAX_BACKLOG_SIZE = Attributes.CreateAttribute<int>(typeof(int), "maxBacklogSize", "Max backlog size");

		/// <summary>
		/// INTERNAL optional attribute defining the length of tagged data.
		/// </summary>
		public static readonly Attribute<int> DATA_LENGTH = Attributes.CreateAttribute<int>(typeof(int), "dataLength", "Data length", 0);

		/// <summary>
		/// All valid attribute keys along with their meaning.
		/// </summary>
		public static readonly string[] DEFAULT_ATTRIBUTE_KEYS = new string[] { 
		    CORRELATION_ID.Key, WORLD_ID.Key, ENTITY_ID.Key, COMPONENT_ID.Key, ID.Key, CASE_ID.Key, ACTIVITY.Key, TIMESTAMP.Key, MODIFIER.Key, QOS_LATENCY_BUDGET.Key, MAX_BACKLOG_SIZE.Key, DATA_LENGTH.Key
		};

		/*
		 * Instance
		 */

		private readonly Attributes attributes;
		/// <summary>
		/// Stays the builder's data even when no data was set; HasData keys off the DATA_LENGTH
		/// attribute, not this field.
		/// </summary>
		private readonly Data data;

		/// <exception cref="ArgumentNullException">If the builder holds no attributes.</exception>
		private Event(Builder builder)
		{
			// check for valid attributes and data
			if (builder.attributes == null)
			{
				// The single string argument is taken as the parameter name, not the message.
				throw new ArgumentNullException("Attributes must be not null");
			}

			// check for mandatory attributes
			builder.attributes.Require(ACTIVITY);

			// Attributes are taken as built; the builder is not read again after construction.
			this.attributes = builder.attributes;
			this.data = builder.data;
		}

		/// <summary>
		/// Get the event type.
		/// </summary>
		public EventType Type
		{
			get
			{
				// Order matters: component wins over entity, entity over world, so an event
				// carrying all three ids is a component event.
				if (attributes.Contains(COMPONENT_ID))
				{
					// if there is a component id, it is a component event (even if there is also a entity or world id given)
					return EventType.COMPONENT;
				}
				else if (attributes.Contains(ENTITY_ID))
				{
					// if there is an entity id, it is an entity event (even if there is also a world id given)
					return EventType.ENTITY;
				}
				else if (attributes.Contains(WORLD_ID))
				{
					// if there is a world id, it is a world event
					return EventType.WORLD;
				}

				// else it is a system event
				return EventType.SYSTEM;
			}
		}

		/// <summary>
		/// Check if an correlation id is present.
		/// </summary>
		public bool HasCorrelationId
		{
			get
			{
				return attributes.Contains(CORRELATION_ID);
			}
		}

		/// <summary>
		/// Get the correlation id or null if undefined.
		/// </summary>
		public string CorrelationId
		{
			get
			{
				return attributes.Get(CORRELATION_ID);
			}
		}

		/// <summary>
		/// Check if a target world is present.
		/// </summary>
		public bool HasWorldId
		{
			get
			{
				return attributes.Contains(WORLD_ID);
			}
		}

		/// <summary>
		/// Get the id of the world where this event should be sent to. 
		/// </summary>
		public long WorldId
		{
			get
			{
				return attributes.Get(WORLD_ID);
			}
		}

		/// <summary>
		/// Check if a entity id is present.
		/// </summary>
		public bool HasEntityId
		{
			get
			{
				return attributes.Contains(ENTITY_ID);
			}
		}

		/// <summary>
		/// Get the id of the entity where this event should be sent to. 
		/// </summary>
		public long EntityId
		{
			get
			{
				return attributes.Get(ENTITY_ID);
			}
		}

		/// <summary>
		/// Check if a component id is present.
		/// </summary>
		public bool HasComponentId
		{
			get
			{
				return attributes.Contains(COMPONENT_ID);
			}
		}

		/// <summary>
		/// Get the id of the component where this event should be sent to. 
		/// </summary>
		public long ComponentId
		{
			get
			{
				return attributes.Get(COMPONENT_ID);
			}
		}

		/// <summary>
		/// Check if a event id is present.
		/// </summary>
		public bool HasId
		{
			get
			{
				return attributes.Contains(ID);
			}
		}

		/// <summary>
		/// Get the event id. Can be used to identify single events. 
		/// </summary>
		public Guid Id
		{
			get
			{
				return attributes.Get(ID);
			}
		}

		/// <summary>
		/// Check if a case id is present.
		/// </summary>
		public bool HasCaseId
		{
			get
			{
				return attributes.Contains(CASE_ID);
			}
		}

		/// <summary>
		/// Get the case id.
		/// </summary>
		public long CaseId
		{
			get
			{
				return attributes.Get(CASE_ID);
			}
		}

		/// <summary>
		/// Get the activity this event should resemble. 
		/// </summary>
		public string Activity
		{
			get
			{
				return attributes.Get(ACTIVITY);
			}
		}

		/// <summary>
		/// Check if a timestamp is present.
		/// </summary>
		public bool HasTimestamp
		{
			get
			{
				return attributes.Contains(TIMESTAMP);
			}
		}

		/// <summary>
		/// UTC timestamp
		/// </summary>
		public long Timestamp
		{
			get
			{
				return attributes.Get(TIMESTAMP);
			}
		}

		/// <summary>
		/// Check if a modifier is present.
		/// </summary>
		public bool HasModifier
		{
			get
			{
				return attributes.Contains(MODIFIER);
			}
		}

		/// <summary>
		/// Get the modifier of an event. Modifiers are used to adjust the event behaviour and semantic.
		/// </summary>
		public EventModifier Modifier
		{
			get {

				if (attributes.Contains(MODIFIER))
				{
					EventModifier ret;
					// Case-insensitive parse, so "persistent" and "PERSISTENT" both match.
					if (Enum.TryParse(attributes.Get(MODIFIER), true, out ret)) {
						return ret;
					}
				}

				// A missing or unparsable modifier reads as TRANSIENT, so HasModifier is the only
				// way to tell the two apart.
				return EventModifier.TRANSIENT;
			}
		}

		/// <summary>
		/// Check if a QOS latency budget is present.
		/// </summary>
		public bool HasQOSLatencyBudget
		{
			get
			{
				return attributes.Contains(QOS_LATENCY_BUDGET);
			}
		}

		/// <summary>
		/// Get the QOS latency budget in milliseconds.
		/// </summary>
		public int QOSLatencyBudget
		{
			get
			{
				return attributes.Get(QOS_LATENCY_BUDGET);
			}
		}

		/// <summary>
		/// Check if a max backlog size is present.
		/// </summary>
		public bool HasMaxBacklogSize
		{
			get
			{
				return attributes.Contains(MAX_BACKLOG_SIZE);
			}
		}

		/// <summary>
		/// Get the max backlog size.
		/// </summary>
		public int MaxBacklogSize
		{
			get
			{
				return attributes.Get(MAX_BACKLOG_SIZE);
			}
		}

		/// <summary>
		/// Check if the QOS budget is exceeded. This method should only be called for MODIFIER TRANSIENT or PERSISTENT events. Otherwise the return
		/// value is undefined.
		/// </summary>
		/// <param name="clock">Clock value in milliseconds that is compared against this event's QOS budget. Subtracting the event's timestamp from clock yields a latency.</param>
		/// <returns>True if the budget is exceeded or false otherwise.</returns>
		public bool IsQOSLatencyBudgetExceeded(long clock)
		{
			// A clock earlier than the timestamp gives a negative latency and never exceeds.
			// Example: clock 1500, timestamp 1000, budget 400 gives 500 > 400, exceeded.
			return HasQOSLatencyBudget && HasTimestamp && (clock - Timestamp > QOSLatencyBudget);
		}

		/// <summary>
		/// Get the attributes of this event.
		/// </summary>
		public Attributes Attributes
		{
			get
			{
				return attributes;
			}
		}

		/// <summary>
		/// Check if data is attached to this event.
		/// </summary>
		public bool HasData
		{
			get
			{
				// A zero or negative length counts as no data even if the attribute is present.
				return attributes.Contains(DATA_LENGTH) && this.DataLength > 0;
			}
		}

		/// <summary>
		/// Get the length of the data.
		/// </summary>
		public int DataLength
		{
			get
			{
				return attributes.Get(DATA_LENGTH);
			}
		}

		/// <summary>
		/// Get this event's data.
		/// </summary>
		public Data Data
		{
			get
			{
				return this.data;
			}
		}

		/// <summary>
		/// Get the activity group of this event, i.e. the activity without its last element.
		/// 
		/// Elements are separated by <code>::</code>. As an example, the activity <code>event::message::text</code>
		/// yields the activity group <code>event::message</code>. An activity without separator yields an empty string.
		/// </summary>
		public string GetActivityGroups()
		{
			// Split with None keeps empty items, so "a::::b" yields three items with an empty
			// middle one.
			string[] items = Activity.Split(DOUBLE_COLON, StringSplitOptions.None);
			// Split always returns at least one item, so this holds for every non-null activity; a
			// name without "::" gives an empty array and Join returns an empty string.
			if (items.Length >= 1)
			{
				// skip last element, it's the activity name
				string[] ret = new string[items.Length - 1];
				Array.Copy(items, 0, ret, 0, items.Length - 1);

				return string.Join("::", ret);
			}

			return string.Empty;
		}

		public override bool Equals(object obj)
		{
			Event evt = obj as Event;
			if (evt != null)
			{
				// Equality rests only on Id; two events without an Id read the same default Guid
				// and compare equal if Get returns the default for absent values.
				return this.Id.Equals(evt.Id);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Consistent with Equals: only Id feeds the hash.
			return 2108858624 + EqualityComparer<Guid>.Default.GetHashCode(Id);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(this.GetType().FullName);
			sb.Append("[");
			StringUtil.Append(sb, "type", Type).Append(",");
			StringUtil.Append(sb, HasCorrelationId, innerSb => StringUtil.Append(innerSb, CORRELATION_ID.Key, CorrelationId).Append(","));
			StringUtil.Append(sb, HasWorldId, innerSb => StringUtil.Append(innerSb, WORLD_ID.Key, WorldId).Append(","));
			StringUtil.Append(sb, HasEntityId, innerSb => StringUtil.Append(innerSb, ENTITY_ID.Key, EntityId).Append(","));
			StringUtil.Append(sb, HasComponentId, innerSb => StringUtil.Append(innerSb, COMPONENT_ID.Key, ComponentId).Append(","));
			StringUtil.Append(sb, HasId, innerSb => StringUtil.Append(innerSb, ID.Key, Id).Append(","));
			StringUtil.Append(sb, HasCaseId, innerSb => StringUtil.Append(innerSb, CASE_ID.Key, CaseId).Append(","));
			StringUtil.Append(sb, HasTimestamp, innerSb => StringUtil.Append(innerSb, TIMESTAMP.Key, Timestamp).Append(","));
			StringUtil.Append(sb, HasModifier, innerSb => StringUtil.Append(innerSb, MODIFIER.Key, Modifier).Append(","));
			StringUtil.Append(sb, HasQOSLatencyBudget, innerSb => StringUtil.Append(innerSb, QOS_LATENCY_BUDGET.Key, QOSLatencyBudget).Append(","));
			StringUtil.Append(sb, HasMaxBacklogSize, innerSb => StringUtil.Append(innerSb, MAX_BACKLOG_SIZE.Key, MaxBacklogSize).Append(","));
			StringUtil.Append(sb, HasData, innerSb => StringUtil.Append(innerSb, DATA_LENGTH.Key, DataLength).Append(","));
			// Activity is written last and without a trailing comma, closing the list before "]".
			StringUtil.Append(sb, ACTIVITY.Key, Activity);
			sb.Append("]");
			return sb.ToString();
		}

		/*
		 * Static Factory methods
		 */

		/// <summary>
		/// Create a client event as a builder instance. Use <code>Build</code> to create an immutable event after build has finished.
		/// </summary>
		/// <returns>A new event builder.</returns>
		public static Builder NewEvent()
		{
			return new Builder();
		}

		/// <summary>
		/// An event builder to tailor events before creation.
		/// </summary>
		public class Builder
		{
			internal Attributes attributes;
			internal Data data;

			/// <summary>
			/// Each Builder owns one attributes builder, so calling Build twice builds from the
			/// same accumulated values.
			/// </summary>
			private readonly Attributes.Builder attributesBuilder = Attributes.NewAttributes();
			private readonly Data.Builder dataBuilder = Data.NewData();

			internal Builder()
			{
			}

			/// <summary>
			/// Set the correlation id. The correlation id can be used by components to signal logical correlation of events. Correlation is context
			/// specific, so the intrepretation of a correlation might depend on the context of activity and component id.
			/// </summary>
			/// <param name="correlationId">The correlation id.</param>
			/// <returns>This builder instance.</returns>
			public Builder withCorrelationId(string correlationId)
			{
				attributesBuilder.withValue(CORRELATION_ID.Key, correlationId);

				return this;
			}

			/// <summary>
			/// Use an automatically generated correlation id. Convenience method that uses <code>WithCorrelationId(Guid.NewGuid().ToString("N"))</code>.
			/// </summary>
			/// <returns>This builder instance.</returns>
			public Builder withCorrelationIdAutoGuid()
			{
				return withCorrelationId(Guid.NewGuid().ToString("N"));
			}

			/// <summary>
			/// Set the world id an event should be sent to. If no world id is specified, the hub will use the sender's default world.
			/// </summary>
			/// <param name="worldId">The world id.</param>
			/// <returns>This builder instance.</returns>
			public Builder withWorldId(long worldId)
			{
				// All values are stored as strings and typed on read through the attribute
				// definitions.
				attributesBuilder.withValue(WORLD_ID.Key, worldId.ToString());

				return this;
			}

			/// <summary>
			/// Set the entity id an event should be sent to. The hub will try to look up the world id of that entity and sent the event to that world, if it exists.
			/// </summary>
			/// <param name="entityId">The entity id.</param>
			/// <returns>This builder instance.</returns>
			public Builder withEntityId(long entityId)
			{
				attributesBuilder.withValue(ENTITY_ID.Key, entityId.ToString());

				return this;
			}

			/// <summary>
			/// Set the component id an event should be sent to. If a component id is specified, a world id and an entity id does not need to be
			/// provided. 
			/// </summary>
			/// <param name="componentId">The component id.</param>
			/// <returns>This builder instance.</returns>
			public Builder withComponentId(long componentId)
			{
				attributesBuilder.withValue(COMPONENT_ID.Key, componentId.ToString());

				return this;
			}

			/// <summary>
			/// Set a case id. Can be used to identify a group of events.
			/// </summary>
			/// <param name="caseId">Case id.</param>
			/// <returns>This builder instance.</returns>
			public Builder withCaseId(long caseId)
			{
				attributesBuilder.withValue(CASE_ID.Key, caseId.ToString());

				return this;
			}

			/// <summary>
			/// Set the activity. Must not be null. Use a unique hierarchical name notation like in Java package, e.g.:
			/// <code>client.event.activity</code>.
			/// </summary>
			/// <param name="activity">Activity name.</param>
			/// <returns>This builder instance.</returns>
			public Builder withActivity(string activity)
			{
				attributesBuilder.withValue(ACTIVITY.Key, activity);

				return this;
			}

			/// <summary>
			/// Set the event modifier. The modifier is used to signal the event mode that is used when the hub is distributing the event to components. The
			/// event modifier must be not null. If it is missing, a BAD_EVENT_MODIFIER error response is sent back to the client.
			/// </summary>
			/// <param name="modifier">The modifier.</param>
			/// <returns>This builder instance.</returns>
			public Builder withModifier(EventModifier modifier)
			{
				attributesBuilder.withValue(MODIFIER.Key, modifier.ToString());

				return this;
			}

			/// <summary>
			/// <para>Set the QOS latency budget in milliseconds. The latency budget is used for validating events. There will be extra
			/// validation if a latency budget is set. Without a latency value everything is checked as usual. Be aware that setting
			/// a latency budget which is too small may lead to error responses.</para>
			/// 
			/// <para>You should not rely on a QOS latency budget, but instead use a sensible both towards client and server values. Respecting latency
			/// implies that clocks are well-synchronized between client and server. 
			/// </para>
			/// 
			/// <para>
			/// The QOS latency budget enforced QOS by server within its charged latency period until the successful
			/// delivery to a subscriber. If the event arrives late, then there is an error. Typically when sending
			/// events you are using/estimating a round-trip-time which is twice the latency. Within a transatlantic
			/// network a latency of 50-70ms for the local ISP is okay. Still the initial timestamp differs between server
			/// and client. One could argue that we want to charge clients for this difference, but we also want to allow
			/// to charge the server for processing times. Consider when publishing through Java a message to a 
			/// World you should roughly estimate calls:
			/// 
			/// 1 * ( (rtt c->server) + (rtt c->world) + (2 * rtt server->world) + 2 * (Java RCMI Call) )
			/// 
			/// Every call would roughly last between 50-300ms. So you end up with
			/// 
			/// 1 * ((1*70ms + 1*70ms + 2*100ms + 2*10ms ) = 400ms
			/// 
			/// This is also the default charge for the latency budget, if not set explicitly. You can differ
			/// the budget for diverse kind of activities.
			/// </para>
			/// </summary>
			/// <param name="latencyBudget">Latency budget in milliseconds.</param>
			/// <returns>This builder instance.</returns>
			public Builder withQOSLatencyBudget(int latencyBudget)
			{
				attributesBuilder.withValue(QOS_LATENCY_BUDGET.Key, latencyBudget.ToString());

				return this;
			}

			/// <summary>
			/// <para>Set the max backlog size.</para>
			/// 
			/// <para>Each event is enqueued into all targeted component inboxes. The size of the targeted component inboxes in the
			/// sum of incoming pending events but not yet processed is called "the backlog size". The server will always process events in a FIFO (first-in first-out)
			/// way.</para>
			/// 
			/// <para>Let's assume these events were received at server. The following table shows the periods from server (S) to first
			/// listening event sink (C) to enlapse until the event is first processed. The latency outline is estimated round trip network latency overhead. The max backlog size is set by the
			/// events sender.</para>
			/// 
			/// <pre>
			/// +---------+-------------+-------------+-------------+
			/// | Activity| Latency     | Max Backlog | Just BL     |
			/// +---------+-------------+-------------+-------------+
			/// | Login   | 50ms        |      -      | -           |
			/// +---------+-------------+-------------+-------------+
			/// | foo     | 80ms        |      2      | 0 * 20      |
			/// +---------+-------------+-------------+-------------+
			/// | bar     | 125ms       |      -      | 1 * 50      |
			/// +---------+-------------+-------------+-------------+
			/// | Logout  | 400ms       |      -      | 2 * 50      |
			/// +---------+-------------+-------------+-------------+
			/// </pre>
			/// 
			/// <para>The last column denotes how much buffered event tasks are before event processing starts, which means
			/// blocking of processing for the event. The <i>Just BL</i> value is the just the backlog without latency. The last column
			/// is always set to <code>num(given events) * event latency</code>.</para>
			/// 
			/// <para>Max backlog overrules latency. Events with only a latency budget might be adjusted to be more important than
			/// other events with a max backlog set.</para>
			/// 
			/// <para>Note that backlogs are not only build for each targeted component but also in direction VR Hub to components in
			/// case the client is late in processing incoming events. In this case, the server is allowed to slightly adjust a Max
			/// backlog value to avoid dead-locks.</para>
			/// 
			/// <para>This concept solely relies on the fact the event receipt over VR Hub participants is synchronized.</para>
			/// </summary>
			/// <param name="maxBacklogSize">The max backlog size.</param>
			/// <returns>This builder instance.</returns>
			public Builder withMaxBacklogSize(int maxBacklogSize)
			{
				attributesBuilder.withValue(MAX_BACKLOG_SIZE.Key, maxBacklogSize.ToString());

				return this;
			}

			/// <summary>
			/// Add an arbitrary attribute to the given event.
			/// </summary>
			/// <param name="key">The attribute key.</param>
			/// <param name="value">The attribute value.</param>
			/// <returns>This builder instance.</returns>
			public Builder withAttribute(string key, string value)
			{
				attributesBuilder.withValue(key, value);

				return this;
			}

			/// <summary>
			/// Add the given attributes to the event.
			/// </summary>
			/// <param name="values">The attribute keys and values.</param>
			/// <returns>This builder instance.</returns>
			public Builder withAttributes(Dictionary<string, string> values)
			{
				attributesBuilder.withValues(values);

				return this;
			}

			/// <summary>
			/// Set the data to send. Length of data is limited due to protocol specs.
			/// </summary>
			/// <param name="data">The data. If null or emptry array, then it is treated as no data.</param>
			/// <returns>This builder instance.</returns>
			public Builder withData(byte[] data)
			{
				if (data != null && data.Length > 0)
				{
					// The length attribute and the data length are set together so HasData and
					// Data agree.
					attributesBuilder.withValue(DATA_LENGTH.Key, data.Length.ToString());
					dataBuilder.withValue(data);
					dataBuilder.withLength(data.Length);
				}
				return this;
			}

			/// <summary>
			/// Set the data to send but define a different length than the array length of the given data
			/// </summary>
			/// <param name="data">The data. If null or length 0, then it is treated as no data.</param>
			/// <param name="dataLength">Length of bytes to read.</param>
			/// <returns>This builder instance.</returns>
			public Builder withData(byte[] data, int dataLength)
			{
				// A negative dataLength passes this check and is stored as is; only zero means no
				// data.
				if (data != null && dataLength != 0)
				{
					attributesBuilder.withValue(DATA_LENGTH.Key, dataLength.ToString());
					dataBuilder.withValue(data);
					dataBuilder.withLength(dataLength);
				}
				return this;
			}

			/// <summary>
			/// Set the data as UTF-8 encoded string. Convenience method that uses <code>WithData(StringUtil.GetBytes(data))</code>.
			/// </summary>
			/// <param name="text">The text.</param>
			/// <returns>This builder instance.</returns>
			public Builder withTextData(string text)
			{
				return withData(StringUtil.GetBytes(text));
			}

			/// <summary>
			/// Build the given event.
			/// </summary>
			/// <returns>An immutable event based on the values set.</returns>
			public Event Build()
			{
				// Attributes must be built before the Event constructor, which reads them from
				// this builder.
				attributes = attributesBuilder.Build();
				data = dataBuilder.Build();

				return new Event(this);
			}
		}
	}
}
