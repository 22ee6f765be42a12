/*
 * The base for actions that report to a URL; their initialization always succeeds.
 */
using System;
using System.Windows.Controls;

namespace WelteRio.Player.Model.Configuration
{
  public abstract class URLReportingAction : Action
  {
    public string URL { get; set; }

    internal override bool Init()
    {
      return true;
    }
  }
}
