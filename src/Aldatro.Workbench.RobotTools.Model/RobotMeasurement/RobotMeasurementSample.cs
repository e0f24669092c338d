/*
 * Collects the channel data gathered at one robot position, along with that position and the time
 * the robot reached it. AddData sorts incoming data by interface into a storage format. For
 * tracking data it keeps only the touches that match the requested trigger event. Rejected data
 * returns false and is not stored, and each accepted entry is wrapped with its own timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.ZForce.Communication;

namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
  public class RobotMeasurementSample
  {
    private List<RobotMeasurementSampleData> data = new List<RobotMeasurementSampleData>();

    public RobotMeasurementSample(Vector3D robotPosition, DateTime robotPositionTime)
    {
      RobotPosition = robotPosition;
      RobotPositionTime = robotPositionTime;
    }

    public Vector3D RobotPosition { get; private set; }

    public DateTime RobotPositionTime { get; private set; }

    public IEnumerable<RobotMeasurementSampleData> Data
    {
      get { return data; }
    }

    /// <summary>
    /// The type checks run in the order signals, tracking, gesture, so an object implementing more
    /// than one is classified by the first match. Any other kind of data yields false. The entry
    /// time is DateTime.Now at the moment of the call, separate from RobotPositionTime.
    /// </summary>
    public bool AddData(IChannelData data, RobotMeasurementTouchTriggerEvent touchTriggerEvent)
    {
      ChannelDataFormatType? type = null;

      if (data is ISignalsData)
      {
        type = ChannelDataFormatType.Json;
      }
      else if (data is ITrackingData)
      {
        var localTracking = (ITrackingData) data;
        // Tracking data with no touches is replaced by a single Invalid touch with id 0 and zero
        // vectors. It is stored only if the trigger accepts Invalid events, such as Any or a value
        // carrying the Invalid flag.
        if (!localTracking.Touches.Any())
        {
          var invalidTouch = new Touch(0, TouchEvent.Invalid, new Vector3D(0d, 0d, 0d), new Vector3D(0d, 0d, 0d));
          data = new ZForceTrackingData(new[]
          {invalidTouch});
          type = ChannelDataFormatType.ZForce;
          if (!TouchTriggerEventCheck(touchTriggerEvent, invalidTouch.Event))
          {
            return false;
          }
        }
        else
        {
          // Keeps only the touches the trigger accepts. For trigger Down and touches Move and
          // Down, only the Down touch is stored, and if none match, nothing is added.
          var trackingTouches =
            localTracking.Touches.Where(t => TouchTriggerEventCheck(touchTriggerEvent, t.Event));
          if (!trackingTouches.Any())
          {
            return false;
          }

          data = new ZForceTrackingData(trackingTouches);
          type = ChannelDataFormatType.ZForce;
        }
      }
      else if (data is IGestureData)
      {
        type = ChannelDataFormatType.ZForceGestureContacts;
      }

      if (!type.HasValue)
      {
        return false;
      }

      this.data.Add(new RobotMeasurementSampleData(data, type.Value, DateTime.Now));
      return true;
    }

    public void Clear()
    {
      data.Clear();
    }

    /// <summary>
    /// Returns true for Any, otherwise whenever one of the set flags matches the touch event. Flags
    /// combine, so Down|Up accepts both events, and NotInvalid accepts every event except Invalid.
    /// </summary>
    private bool TouchTriggerEventCheck(RobotMeasurementTouchTriggerEvent touchTriggerEvent, TouchEvent touchEvent)
    {
      if (touchTriggerEvent == RobotMeasurementTouchTriggerEvent.Any)
      {
        return true;
      }

      if (touchTriggerEvent.HasFlag(RobotMeasurementTouchTriggerEvent.Down) && touchEvent == TouchEvent.Down)
      {
        return true;
      }

      if (touchTriggerEvent.HasFlag(RobotMeasurementTouchTriggerEvent.Up) && touchEvent == TouchEvent.Up)
      {
        return true;
      }

      if (touchTriggerEvent.HasFlag(RobotMeasurementTouchTriggerEvent.Move) && touchEvent == TouchEvent.Move)
      {
        return true;
      }

      if (touchTriggerEvent.HasFlag(RobotMeasurementTouchTriggerEvent.Invalid) && touchEvent == TouchEvent.Invalid)
      {
        return true;
      }

      if (touchTriggerEvent.HasFlag(RobotMeasurementTouchTriggerEvent.NotInvalid) && touchEvent != TouchEvent.Invalid)
      {
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Holds one stored entry: the data as stored, which may be the filtered or substituted tracking
  /// data, together with its format and the time it was added.
  /// </summary>
  public class RobotMeasurementSampleData
  {
    public RobotMeasurementSampleData(IChannelData data, ChannelDataFormatType type, DateTime time)
    {
      Data = data;
      Type = type;
      Time = time;
    }

    public DateTime Time
    {
      get; set;
    }

    public IChannelData Data
    {
      get; set;
    }

    public ChannelDataFormatType Type
    {
      get; set;
    }
  }
}
