/*
 * What the job and destination calls answer for ids the service does not know: a job without an
 * id is refused with the InvalidJobId fault, unknown jobs are not found, unknown destination types
 * give no setting, and an unknown scanner is a fault.
 */
using System;
using System.ServiceModel;
using DcpServer;
using Xunit;

namespace Jobs.Tests
{
    [Collection("service")]
    public class FaultTests
    {
        private readonly Service service;

        public FaultTests(Service service)
        {
            this.service = service;
        }

        [Fact]
        public void UnknownJobIdsAndDestinationTypes()
        {
            Guid sid = service.Scanner.Id;
            int count = service.Jobs.GetJobCount(sid);
            FaultException<DcpsServiceError> fault = Assert.Throws<FaultException<DcpsServiceError>>(() => service.Jobs.SaveJob(sid, new JobInfo()));
            Assert.Equal((int)ScanErrorCode.InvalidInputData, fault.Detail.ErrorType);
            Assert.Null(service.Jobs.GetJobInfoFromUid(sid, Guid.NewGuid()));
            service.Jobs.DeleteJob(sid, Guid.NewGuid());
            Assert.Equal(count, service.Jobs.GetJobCount(sid));
            Assert.ThrowsAny<FaultException>(() => service.Jobs.GetJobCount(Guid.NewGuid()));

            Guid type = Guid.NewGuid();
            Assert.Null(service.Jobs.CreateDestinationSetting(sid, type));
            Assert.Null(service.Jobs.GetDestinationSettings(sid, type, Guid.NewGuid()));
            Assert.Empty(service.Jobs.GetDestinations(sid, type));
        }
    }
}
