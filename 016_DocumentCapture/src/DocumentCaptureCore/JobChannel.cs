/*
 * Lets program instances talk to each other over .NET Remoting IPC channels named from ChennelName
 * plus a port name. A server process uses JobChannelServer to register JobChannel as a singleton
 * under ClassName. Other processes reach it either through JobChannelClient.TryConnect, which
 * reads IsRunning, or through JobChannel.CreateObject, whose proxy can call Start. Start runs in
 * the server process and dispatches to the handler that process stored in ChannelMethods under the
 * channel name. Disposing a server or client object unregisters the channel it registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Security;

namespace DocumentCaptureCore
{
	/// <summary>
	/// Per-process table of handlers keyed by channel name; JobChannel.Start looks a handler up
	/// here in the process that hosts the remote object.
	/// </summary>
	public static class ChannelMethods 
	{
		private static Dictionary<string, EventHandler> methods = new Dictionary<string, EventHandler>();
		public static void AddMethod(string channelName, EventHandler handler)
		{
			// Assigning through the indexer replaces any handler already stored under that name,
			// so each name holds only one handler.
			methods[channelName] = handler;
		}
		public static void FireEvent(string channelName, object sender, EventArgs e)
		{
			// An unknown name is ignored instead of raising an error.
			if (methods.ContainsKey(channelName)) 
			{
				methods[channelName](sender, e);
			}
		}
		public static void RemoveMethod(string channelName)
		{
			if (methods.ContainsKey(channelName)) 
			{
				methods.Remove(channelName);
			}
		}
	}

	/// <summary>
	/// Because it is registered as a singleton, property values set through any proxy are held by
	/// one instance in the server process.
	/// </summary>
	public sealed class JobChannel : MarshalByRefObject
	{
		public const string ChennelName = "DCU_JobRunner_IPC";
		public const string ClassName = "BullteinBoard";

		public const string RootPort = "DCU_RootPort";

		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public static JobChannel CreateObject(string portName)
		{
			try
			{
				string objName = string.Concat("ipc://", ChennelName, "_", portName, "/", ClassName);
				// Activator.GetObject only builds a proxy; the ChannelName assignment below is the
				// first call that reaches the server, so a missing server shows up there as an
				// exception and the method returns null.
				JobChannel remoteObjectReference = (JobChannel)Activator.GetObject(typeof(JobChannel), objName);
				// The full URL becomes the remote object's ChannelName, so Start fires the handler
				// that the server process added to ChannelMethods under that exact URL.
				remoteObjectReference.ChannelName = objName;
				return remoteObjectReference;
			}
			catch (Exception)
			{
				return null;
			}
		}
		public void Start()
		{
			// This runs in the server process, so the handler is looked up in that process's
			// ChannelMethods table.
			ChannelMethods.FireEvent(this.ChannelName, this, EventArgs.Empty);
		}
		private bool isRunning;
		public bool IsRunning
		{
			get { return this.isRunning; }
			set { this.isRunning = value; }
		}
		private string currentDevice;
		public string CurrentDevice
		{
			get { return currentDevice; }
			set { currentDevice = value; }
		}
		private string channelName;
		public string ChannelName
		{
			get { return channelName; }
			set { channelName = value; }
		}
	}

	public sealed class JobChannelServer : IDisposable
	{
		/// <summary>
		/// RemoveChannel and Dispose unregister only this per-instance channel; appRootServer is
		/// static, shared by every instance and is not unregistered by them.
		/// </summary>
		private IpcServerChannel servChannel;
		private static IpcServerChannel appRootServer;

		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public bool CreateServer(string portName)
		{
			// Any failure while creating or registering the channel returns false instead of
			// throwing.
			try
			{
				servChannel = new IpcServerChannel(JobChannel.ChennelName + "_" + portName);
				ChannelServices.RegisterChannel(servChannel, false);
				// Registered as a singleton under ClassName, so every client of this port shares
				// one instance.
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(JobChannel), JobChannel.ClassName, WellKnownObjectMode.Singleton);
				// A zero lease time gives remoted objects an unlimited lifetime, so the singleton
				// is not collected between calls.
				LifetimeServices.LeaseTime = TimeSpan.Zero;
				LifetimeServices.RenewOnCallTime = TimeSpan.Zero;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public bool CreateAppRootServer(string portName)
		{
			try
			{
				// The root channel is created at most once per process; later calls, even with
				// another port name, return true without registering anything.
				if (appRootServer == null)
				{
					appRootServer = new IpcServerChannel(JobChannel.ChennelName + "_" + portName);
					ChannelServices.RegisterChannel(appRootServer, false);
					RemotingConfiguration.RegisterWellKnownServiceType(typeof(JobChannel), JobChannel.ClassName, WellKnownObjectMode.Singleton);
					LifetimeServices.LeaseTime = TimeSpan.Zero;
					LifetimeServices.RenewOnCallTime = TimeSpan.Zero;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public void RemoveChannel()
		{
			try
			{
				if (this.servChannel != null)
				{
					ChannelServices.UnregisterChannel(this.servChannel);
				}
			}
			catch (Exception)
			{
			}
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			this.RemoveChannel();
			this.servChannel = null;
		}

		#endregion
	}

	public class ServerMethods
	{
		/// <summary>
		/// Static event raised by Start with a null sender; Start does nothing when no handler is
		/// attached.
		/// </summary>
		public static event EventHandler StartHandler;
		public static void Start()
		{
			if (StartHandler != null)
			{
				StartHandler(null, EventArgs.Empty);
			}
		}
	}

	public sealed class JobChannelClient : IDisposable
	{
		IpcClientChannel clientChannel;

		/// <summary>
		/// Registers an IPC client channel on the first call, maps JobChannel to the server URL for
		/// portName and reads IsRunning from the remote singleton; any failure, including no server
		/// listening, gives false.
		/// </summary>
		public bool TryConnect(string portName)
		{
			try
			{
				if (clientChannel == null)
				{
					clientChannel = new IpcClientChannel();
					ChannelServices.RegisterChannel(clientChannel, false);
				}

				WellKnownClientTypeEntry entry = RemotingConfiguration.IsWellKnownClientType(typeof(JobChannel));
				// The client mapping is added only when none exists yet, so a later call with a
				// different portName keeps using the first URL.
				if (entry == null || entry.ObjectType != typeof(JobChannel))
				{
					RemotingConfiguration.RegisterWellKnownClientType(
						typeof(JobChannel),
						"ipc://" + JobChannel.ChennelName + "_" + portName + "/" + JobChannel.ClassName);
				}
				
				// Because JobChannel is registered as a well-known client type, new returns a
				// proxy and IsRunning is read from the server.
				JobChannel server = new JobChannel();
				return server.IsRunning;
			}
			catch (Exception)
			{
			}
			return false;
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			// Errors from unregistering are ignored, so Dispose does not throw.
			try
			{
				if (this.clientChannel != null)
				{
					ChannelServices.UnregisterChannel(this.clientChannel);
				}
				this.clientChannel = null;
			}
			catch (Exception)
			{
			}
		}

		#endregion
	}
}
