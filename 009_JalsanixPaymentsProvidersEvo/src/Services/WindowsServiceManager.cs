/*
 * Starts, stops and restarts one named Windows service through a lazily created ServiceController,
 * and reports each outcome as a ServiceActionResult instead of throwing. Each action first
 * refreshes the cached controller's status. If the service is already in the target state, it
 * returns at once; if the service is moving toward it, it waits. Otherwise it sends the command
 * and waits up to the configured timeout. Any exception, including a timed-out wait, becomes a
 * failure with no status. Restart runs stop and then start, and disposing releases the cached
 * controller.
 */
using System;
using System.ServiceProcess;

namespace Jalsanix.Payments.Providers.Evo.Services
{
    public class ServiceActionResult
    {
        public bool Success { get; }
        public string Message { get; }
        /// <summary>
        /// Null when the action failed with an exception, since no status is read on that path.
        /// </summary>
        public ServiceControllerStatus? Status { get; }

        /// <summary>
        /// Private, so results can only be built through Ok and Fail, which fix the Success flag.
        /// </summary>
        private ServiceActionResult(
            bool success,
            string message,
            ServiceControllerStatus? status)
        {
            Success = success;
            Message = message;
            Status = status;
        }

        public static ServiceActionResult Ok(
            string message,
            ServiceControllerStatus? status)
        {
            return new ServiceActionResult(true, message, status);
        }

        public static ServiceActionResult Fail(
            string message,
            ServiceControllerStatus? status)
        {
            return new ServiceActionResult(false, message, status);
        }
    }

    public class WindowsServiceManager : IDisposable
    {
        private readonly string _serviceName;
        private readonly TimeSpan _timeout;
        private ServiceController? _controller;
        private bool _disposed;

        /// <summary>
        /// Uses a default wait of 10 seconds for each status transition.
        /// </summary>
        public WindowsServiceManager(string serviceName)
            : this(serviceName, TimeSpan.FromSeconds(10))
        {
        }

        public WindowsServiceManager(
            string serviceName,
            TimeSpan timeout)
        {
            // Rejects null, empty or whitespace-only names up front, so the error shows here and
            // not on the first service call.
            if (string.IsNullOrWhiteSpace(serviceName))
                throw new ArgumentException(
                    "Service name cannot be empty.",
                    nameof(serviceName));

            _serviceName = serviceName;
            _timeout = timeout;
        }

        private ServiceController GetController()
        {
            // Built on first use and reused by every later call until disposal.
            _controller ??= new ServiceController(_serviceName);
            return _controller;
        }

        public ServiceActionResult StartService()
        {
            try
            {
                var srv = GetController();
                // ServiceController caches Status until Refresh is called, so without this a
                // reused controller would report the state read by an earlier call.
                srv.Refresh();

                if (srv.Status == ServiceControllerStatus.Running)
                    return ServiceActionResult.Ok(
                        "Service is already running.",
                        srv.Status);

                if (srv.Status == ServiceControllerStatus.StartPending ||
                    srv.Status == ServiceControllerStatus.ContinuePending)
                {
                    // WaitForStatus throws if Running is not reached within _timeout; the catch
                    // below turns that into a failure result.
                    srv.WaitForStatus(ServiceControllerStatus.Running, _timeout);
                    return ServiceActionResult.Ok(
                        "Service started (waited pending).",
                        srv.Status);
                }

                srv.Start();
                srv.WaitForStatus(ServiceControllerStatus.Running, _timeout);

                return ServiceActionResult.Ok(
                    "Service started successfully.",
                    srv.Status);
            }
            catch (Exception ex)
            {
                return ServiceActionResult.Fail(
                    "Error starting service: " + ex.Message,
                    null);
            }
        }

        public ServiceActionResult StopService()
        {
            try
            {
                var srv = GetController();
                srv.Refresh();

                if (srv.Status == ServiceControllerStatus.Stopped)
                    return ServiceActionResult.Ok(
                        "Service is already stopped.",
                        srv.Status);

                if (srv.Status == ServiceControllerStatus.StopPending)
                {
                    srv.WaitForStatus(ServiceControllerStatus.Stopped, _timeout);
                    return ServiceActionResult.Ok(
                        "Service stopped (waited pending).",
                        srv.Status);
                }

                // A running service that does not accept stop commands gets a failure that still
                // carries its current status, not an exception.
                if (srv.CanStop)
                {
                    srv.Stop();
                    srv.WaitForStatus(ServiceControllerStatus.Stopped, _timeout);
                    return ServiceActionResult.Ok(
                        "Service stopped successfully.",
                        srv.Status);
                }

                return ServiceActionResult.Fail(
                    "Service cannot be stopped (CanStop=false).",
                    srv.Status);
            }
            catch (Exception ex)
            {
                return ServiceActionResult.Fail(
                    "Error stopping service: " + ex.Message,
                    null);
            }
        }

        public ServiceActionResult RestartService()
        {
            // The stop result is discarded, so only the start attempt is returned; if stopping
            // fails and the service keeps running, start reports it as already running.
            StopService();

            return StartService();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing after the first.
            if (!_disposed)
            {
                if (disposing)
                {
                    _controller?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
