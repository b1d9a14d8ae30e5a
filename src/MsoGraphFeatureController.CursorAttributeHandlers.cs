/*
 * Wires the oscilloscope graph's cursors to the instrument's cursor model in both directions.
 * Instrument attribute changes are mapped to three kinds of update: recomputing cursor properties,
 * refreshing the graph, or updating indicators. Mouse events on the view's cursor handles and
 * off-screen indicators are routed back to the cursor manager or to handlers in this controller.
 * Everything is registered into the caller's attribute and event-command lists rather than
 * subscribed directly, and the method does nothing when the instrument exposes no cursor
 * collection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using Action = System.Action;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoGraphFeatureController : FeatureController<IMsoInstrument>, IFeatureAttributeObserver, IMsoGraphController
    {
        /// <summary>
        /// Fills the two lists passed in and assigns the cursor1Handles and cursor2Handles fields.
        /// Every entry pairs one attribute or one view element with a callback. Nothing here
        /// invokes the callbacks; they run only when the registered attributes change or the
        /// registered events fire.
        /// </summary>
        private void InitializeCursorAttributeHandlers(AttributeActionList attributeActionList, EventCommandList eventCommandList)
        {
            // When the cursor collection is null, no cursor attribute actions or event commands
            // are added, and this method leaves both handle arrays unassigned.
            if (null != Instrument.CursorCollection)
            {
                // Eight cursors: two each from the time, track, voltage and manual groups. Only
                // their Domain attributes are read below.
                var cursors = new ICursor[8]
                {
                    Instrument.CursorCollection.TimeCursorGroup.TimeCursor1,
                    Instrument.CursorCollection.TimeCursorGroup.TimeCursor2, 
                    Instrument.CursorCollection.TrackCursorGroup.ManualCursor1, 
                    Instrument.CursorCollection.TrackCursorGroup.ManualCursor2, 
                    Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor1, 
                    Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor2,
                    Instrument.CursorCollection.ManualCursorGroup.ManualCursor1,
                    Instrument.CursorCollection.ManualCursorGroup.ManualCursor2
                };
                
                foreach (var cursor in cursors)
                {
                    // A Domain change on any of the eight cursors sends the cursor manager back
                    // through UpdateCursorProperties.
                    attributeActionList.Add(cursor.Domain, cursorManager.UpdateCursorProperties);
                }

                // Ten attributes, all routed to the same properties update: the Terminal of all
                // eight cursors, plus TerminalId for the two time cursors only. The casts to
                // ICursor make the compiler select the ICursor member instead of the one on the
                // cursor's declared type.
                var cursorAttributes = new IAttribute[10]
                {
                    ((ICursor)Instrument.CursorCollection.TimeCursorGroup.TimeCursor1).Terminal,
                    ((ICursor)Instrument.CursorCollection.TimeCursorGroup.TimeCursor2).Terminal,
                    Instrument.CursorCollection.TimeCursorGroup.TimeCursor1.TerminalId,
                    Instrument.CursorCollection.TimeCursorGroup.TimeCursor2.TerminalId,
                    ((ICursor)Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor1).Terminal,
                    ((ICursor)Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor2).Terminal,
                    ((ICursor)Instrument.CursorCollection.TrackCursorGroup.ManualCursor1).Terminal,
                    ((ICursor)Instrument.CursorCollection.TrackCursorGroup.ManualCursor2).Terminal,
                    ((ICursor)Instrument.CursorCollection.ManualCursorGroup.ManualCursor1).Terminal,
                    ((ICursor)Instrument.CursorCollection.ManualCursorGroup.ManualCursor2).Terminal,
                };

                foreach (var attribute in cursorAttributes)
                {
                    attributeActionList.Add(attribute, cursorManager.UpdateCursorProperties);
                }

                // Changes to which cursor type is active, and to whether cursors are enabled at
                // all, also rerun the properties update. This is in addition to per-cursor
                // changes.
                attributeActionList.Add(Instrument.CursorCollection.ActiveCursorType, cursorManager.UpdateCursorProperties);
                attributeActionList.Add(Instrument.CursorCollection.Enabled, cursorManager.UpdateCursorProperties);

                // Ten position attributes that trigger a graph refresh. The time and track cursors
                // contribute Time only, the voltage cursors contribute Voltage only, and each
                // manual cursor contributes both Time and Voltage (2 + 2 + 2 + 4 = 10).
                var cursorAccessorAttributes = new IAttribute[10]
                {
                    ((IManualCursor) Instrument.CursorCollection.TimeCursorGroup.TimeCursor1).Time,
                    ((IManualCursor)Instrument.CursorCollection.TimeCursorGroup.TimeCursor2).Time,
                    Instrument.CursorCollection.TrackCursorGroup.ManualCursor1.Time,
                    Instrument.CursorCollection.TrackCursorGroup.ManualCursor2.Time,  
                    ((ICursor)Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor1).Voltage,  
                    ((ICursor)Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor2).Voltage,  
                    Instrument.CursorCollection.ManualCursorGroup.ManualCursor1.Time,
                    ((ICursor)Instrument.CursorCollection.ManualCursorGroup.ManualCursor1).Voltage,
                    Instrument.CursorCollection.ManualCursorGroup.ManualCursor2.Time,
                    ((ICursor)Instrument.CursorCollection.ManualCursorGroup.ManualCursor2).Voltage,
                };

                foreach (var attribute in cursorAccessorAttributes)
                {
                    // The refresh request goes through AsMsoGraphController. Because of that, the
                    // callback is the controller's IMsoGraphController member, passed as a method
                    // group.
                    attributeActionList.Add(attribute, AsMsoGraphController.RequestGraphRefresh);
                }

                // Fourteen attributes drive indicator updates. Time and Voltage come from the
                // time, track and manual cursors, but only Voltage from the voltage cursors (4 + 4
                // + 2 + 4 = 14). Ten of these attributes also appear in the refresh list above, so
                // the same attribute gets both a refresh action and an indicator action added.
                var cursorIndicatorAttributes = new IAttribute[14]
                {
                    ((IManualCursor)Instrument.CursorCollection.TimeCursorGroup.TimeCursor1).Time,
                    ((IManualCursor)Instrument.CursorCollection.TimeCursorGroup.TimeCursor2).Time,
                    ((ICursor)Instrument.CursorCollection.TimeCursorGroup.TimeCursor1).Voltage,
                    ((ICursor) Instrument.CursorCollection.TimeCursorGroup.TimeCursor2).Voltage,
                    Instrument.CursorCollection.TrackCursorGroup.ManualCursor1.Time,
                    Instrument.CursorCollection.TrackCursorGroup.ManualCursor2.Time,
                    ((ICursor)Instrument.CursorCollection.TrackCursorGroup.ManualCursor1).Voltage,
                    ((ICursor)Instrument.CursorCollection.TrackCursorGroup.ManualCursor2).Voltage,
                    ((ICursor)Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor1).Voltage,
                    ((ICursor)Instrument.CursorCollection.VoltageCursorGroup.VoltageCursor2).Voltage,
                    Instrument.CursorCollection.ManualCursorGroup.ManualCursor1.Time,
                    ((ICursor)Instrument.CursorCollection.ManualCursorGroup.ManualCursor1).Voltage,
                    Instrument.CursorCollection.ManualCursorGroup.ManualCursor2.Time,
                    ((ICursor)Instrument.CursorCollection.ManualCursorGroup.ManualCursor2).Voltage
                };

                foreach (var attribute in cursorIndicatorAttributes)
                {
                    // UpdateIndicators is wrapped in a lambda rather than passed as a method group
                    // like the other callbacks.
                    attributeActionList.Add(attribute, () => cursorManager.UpdateIndicators());
                }

                // Both arrays keep the same order: time, voltage, track, manual X, manual Y. So
                // index 2 is the track handle in either array. They are stored in fields, not
                // locals, so they outlive this call.
                cursor1Handles = new Handle[5] { View.TimeCursor1Handle, View.VoltageCursor1Handle, View.TrackCursor1Handle, View.ManualCursorX1Handle, View.ManualCursorY1Handle };
                cursor2Handles = new Handle[5] { View.TimeCursor2Handle, View.VoltageCursor2Handle, View.TrackCursor2Handle, View.ManualCursorX2Handle, View.ManualCursorY2Handle };

                // Double-clicking any of the five cursor-1 handles resets cursor 1, whichever
                // cursor kind the handle belongs to. Setting Handled marks the event as consumed,
                // so handlers that honour the flag skip it.
                foreach (var handle in cursor1Handles)
                {
                    eventCommandList.Add(
                        RegisterEventCommand.CreateDoubleClickEventCommand(
                            handle,
                            (sender, e) =>
                            {
                                e.Handled = true;
                                cursorManager.ResetCursorPosition(CursorNumber.cursor1);
                            }
                        )
                    );
                }

                // Same registration as the previous loop, but for the cursor-2 handles, resetting
                // cursor 2.
                foreach (var handle in cursor2Handles)
                {
                    eventCommandList.Add(
                        RegisterEventCommand.CreateDoubleClickEventCommand(
                            handle,
                            (sender, e) =>
                            {
                                e.Handled = true;
                                cursorManager.ResetCursorPosition(CursorNumber.cursor2);
                            }
                        )
                    );
                }

                // Only time and voltage cursors get off-screen indicators registered here. Time
                // cursors have left and right indicators, voltage cursors have above and below
                // indicators. Each click passes the cursor number, the side the cursor went off,
                // and the mouse event arguments to OnClickCursorOffScreenIndicator.
                eventCommandList.Add(
                    RegisterEventCommand.CreateLeftMouseDownEventCommand(
                        View.TimeCursor1HandleLeftOffScreenIndicator,
                        (sender, e) => OnClickCursorOffScreenIndicator(CursorNumber.cursor1, HandleOffScreenVisibility.Left, e)
                    )
                );

                // Cursor 1's right-hand indicator pairs with HandleOffScreenVisibility.Right,
                // matching the indicator's side.
                eventCommandList.Add(
                    RegisterEventCommand.CreateLeftMouseDownEventCommand(
                        View.TimeCursor1HandleRightOffScreenIndicator,
                        (sender, e) => OnClickCursorOffScreenIndicator(CursorNumber.cursor1, HandleOffScreenVisibility.Right, e)
                    )
                );

                // Cursor 2's indicators are registered right before left; the registration order
                // does not change which direction each indicator reports.
                eventCommandList.Add(
                    RegisterEventCommand.CreateLeftMouseDownEventCommand(
                        View.TimeCursor2HandleRightOffScreenIndicator,
                        (sender, e) => OnClickCursorOffScreenIndicator(CursorNumber.cursor2, HandleOffScreenVisibility.Right, e)
                    )
                );

                eventCommandList.Add(
                    RegisterEventCommand.CreateLeftMouseDownEventCommand(
                        View.TimeCursor2HandleLeftOffScreenIndicator,
                        (sender, e) => OnClickCursorOffScreenIndicator(CursorNumber.cursor2, HandleOffScreenVisibility.Left, e)
                    )
                );

                // Above-screen indicators report HandleOffScreenVisibility.Up for their cursor,
                // and the below-screen ones that follow report Down.
                eventCommandList.Add(
                    RegisterEventCommand.CreateLeftMouseDownEventCommand(
                        View.VoltageCursor1AboveScreenIndicator,
                        (sender, e) => OnClickCursorOffScreenIndicator(CursorNumber.cursor1, HandleOffScreenVisibility.Up, e)
                    )
                );

                eventCommandList.Add(
                    RegisterEventCommand.CreateLeftMouseDownEventCommand(
                        View.VoltageCursor2AboveScreenIndicator,
                        (sender, e) => OnClickCursorOffScreenIndicator(CursorNumber.cursor2, HandleOffScreenVisibility.Up, e)
                    )
                );

                eventCommandList.Add(
                    RegisterEventCommand.CreateLeftMouseDownEventCommand(
                        View.VoltageCursor1BelowScreenIndicator,
                        (sender, e) => OnClickCursorOffScreenIndicator(CursorNumber.cursor1, HandleOffScreenVisibility.Down, e)
                    )
                );

                eventCommandList.Add(
                    RegisterEventCommand.CreateLeftMouseDownEventCommand(
                        View.VoltageCursor2BelowScreenIndicator,
                        (sender, e) => OnClickCursorOffScreenIndicator(CursorNumber.cursor2, HandleOffScreenVisibility.Down, e)
                    )
                );

                // Thirty commands: ten handles times three drag phases, in blocks of ten. Every
                // handle's change-start goes to the same OnCursorHandlePositionChangeStarted
                // method group, which receives the sender and arguments. Position changes pass
                // only the cursor number taken from the handle's digit, so moving
                // ManualCursorY2Handle reports cursor2, exactly as TimeCursor2Handle does. Change
                // completion calls OnCursorPositionChangeCompleted with no arguments, so it is not
                // told which handle or cursor finished moving.
                var cursorCommands = new IRegisterEventCommand[30]
                {
                    // Start Change
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.TrackCursor1Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.TrackCursor2Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.TimeCursor1Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.TimeCursor2Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.VoltageCursor1Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.VoltageCursor2Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.ManualCursorX1Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.ManualCursorX2Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.ManualCursorY1Handle, OnCursorHandlePositionChangeStarted),
                    RegisterEventCommand.CreateChangeStartedEventCommand(View.ManualCursorY2Handle, OnCursorHandlePositionChangeStarted),
                
                    // Position Change
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.TrackCursor1Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor1)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.TrackCursor2Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor2)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.TimeCursor1Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor1)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.TimeCursor2Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor2)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.VoltageCursor1Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor1)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.VoltageCursor2Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor2)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.ManualCursorX1Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor1)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.ManualCursorX2Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor2)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.ManualCursorY1Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor1)),
                    RegisterEventCommand.CreatePositionChangedEventCommand(View.ManualCursorY2Handle, (sender, e) => cursorManager.OnCursorPositionChanged(CursorNumber.cursor2)),
                
                    // Change Complete
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.TrackCursor1Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.TrackCursor2Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.TimeCursor1Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.TimeCursor2Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.VoltageCursor1Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.VoltageCursor2Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.ManualCursorX1Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.ManualCursorX2Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.ManualCursorY1Handle, (sender, e) => OnCursorPositionChangeCompleted()),
                    RegisterEventCommand.CreateChangeCompletedEventCommand(View.ManualCursorY2Handle, (sender, e) => OnCursorPositionChangeCompleted())
                };

                // The whole array is added in one call, using the overload that takes a collection
                // of commands, rather than one Add per command as above.
                eventCommandList.Add(cursorCommands);
            }
        }
    }
}
