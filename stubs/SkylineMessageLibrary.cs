// Stand-in for the NationalInstruments.Skyline.SkylineMessageLibrary messages that SmConsole
// sends, which no registry serves. It holds only the members that SmConsole uses.
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.SkylineMessageLibrary.CoreMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.CoreMessages
{
    /// <summary>
    /// The base class of messages routed over the message bus.
    /// </summary>
    public abstract class RoutedMessage
    {
        /// <summary>Gets or sets the node the message was published from.</summary>
        public string NodeName { get; set; }
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages
{
    /// <summary>
    /// Carries new timestamped values for tags to tag ingestion.
    /// </summary>
    public class TagUpdateValuesRoutedMessage : RoutedMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TagUpdateValuesRoutedMessage"/> class.
        /// </summary>
        /// <param name="updates">The updates, one per tag path.</param>
        public TagUpdateValuesRoutedMessage(List<Update> updates)
        {
            Updates = updates;
        }

        /// <summary>Gets the updates.</summary>
        public List<Update> Updates { get; }
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects
{
    /// <summary>The type of a tag value.</summary>
    public enum DataType
    {
        /// <summary>A string value.</summary>
        String,
    }

    /// <summary>A value with its type.</summary>
    public class TypedValue
    {
        /// <summary>Gets or sets the type of the value.</summary>
        public DataType Type { get; set; }

        /// <summary>Gets or sets the value as text.</summary>
        public string Value { get; set; }
    }

    /// <summary>A value at a point in time.</summary>
    public class TimestampedValue
    {
        /// <summary>Gets or sets when the value was taken.</summary>
        public DateTime Timestamp { get; set; }

        /// <summary>Gets or sets the value.</summary>
        public TypedValue Value { get; set; }
    }

    /// <summary>New values for one tag.</summary>
    public class Update
    {
        /// <summary>Gets or sets the tag's path.</summary>
        public string Path { get; set; }

        /// <summary>Gets or sets the values.</summary>
        public List<TimestampedValue> Updates { get; set; }
    }
}
