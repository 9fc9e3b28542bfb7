/*
 * The events that carry write frames from the settings dialogs to the view model that owns the
 * device's port.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Infrastructure.Event
{
    public class PH1100CommandSend : CompositePresentationEvent<string>
    {
    }

    public class Ph1000AggregationEvent : CompositePresentationEvent<string>
    {
    }

    public class Ph1000AggregationEventMultiple : CompositePresentationEvent<List<string>>
    {
    }

    public class Pv2000ProCommandSend : CompositePresentationEvent<string>
    {
    }

    public class Rs485CommandSend : CompositePresentationEvent<string>
    {
    }
}
