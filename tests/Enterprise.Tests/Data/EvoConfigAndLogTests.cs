/*
 * Checks two things on the shared Data databases. The first is Evo POS configuration, where a new
 * POS is filled from template "00" and its password is encrypted. The second is the Evo
 * transaction log, which is written, filtered by POS, text and date, read in detail and later
 * given a folio.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;
using Xunit;

namespace Enterprise.Tests.Data;

[Collection("Data")]
public class EvoConfigAndLogTests(DataFixture db)
{
    [Fact]
    public async Task A_new_pos_takes_the_template_and_keeps_its_secrets_encrypted()
    {
        var ops = db.Payments();
        // Only the user, the password and CvmLimit are given; the SocketPort assertion below shows
        // that the missing fields come from the template.
        Assert.True(await ops.SaveEvoConfigAsync("07", new EvoPaymentConfig { POS = "07", Usuario = "cajero7", Contraseña = "pw7", CvmLimit = 300m }));

        var cfg = await ops.GetEvoConfigAsync("07");
        Assert.NotNull(cfg);
        Assert.Equal("11000", cfg!.SocketPort);            // from template POS "00"
        Assert.Equal("cajero7", cfg.Usuario);
        Assert.Equal("pw7", cfg.Contraseña);
        Assert.Equal(300m, cfg.CvmLimit);
        // The stored column differs from the plaintext, while GetEvoConfigAsync returned "pw7", so
        // the value is encrypted when written and decrypted when read.
        Assert.NotEqual("pw7", db.Scalar(db.PaymentsDb, "SELECT Contrasena FROM evo.EvoConfig WHERE Pos = '07'"));
        // A POS that was never saved gives null instead of a copy of the template.
        Assert.Null(await ops.GetEvoConfigAsync("55"));
        Assert.Contains("07", await ops.GetConfiguredPosListAsync());
    }

    [Fact]
    public async Task Transaction_log_is_written_listed_with_filters_and_read_in_detail()
    {
        var ops = db.Payments();
        var paymentId = Guid.NewGuid();
        var sale = new EvoPaymentTransactionResponse { trn_internal_respcode = -1, trn_id = 4711, trn_amount = 150.5m, trn_msg_host = "APROBADA", trn_auth_code = "A1B2", documento = "T060S000", documentoDesc = "Venta", trn_trama = "dcs_form=T060S000|trn_usr_id=***" };
        // A response code of -1 is listed below with the status name "Aprobada".
        Assert.True(await ops.LogEvoTransactionAsync(sale, "31", "0001", 0, 0, "MESA-9", paymentId, false, "key-31", 1, DateTime.Today));
        // A second entry under POS "32" gives the POS, search and date filters something to
        // exclude.
        Assert.True(await ops.LogEvoTransactionAsync(new EvoPaymentTransactionResponse { trn_internal_respcode = 6, documento = "T120S000" }, "32", "0002", 4711));

        // The range from yesterday to today includes the entry that was logged with
        // DateTime.Today.
        var list = await ops.GetTransactionLogsAsync(pos: "31", from: DateTime.Today.AddDays(-1), to: DateTime.Today);
        var row = Assert.Single(list);
        Assert.Equal("Aprobada", row.StatusName);
        Assert.Equal("Venta", row.OperationName);
        Assert.Equal(150.5m, row.Amount);
        Assert.Equal(paymentId, row.PaymentId);
        // Searching "0002" finds only the second entry.
        Assert.Equal("32", Assert.Single(await ops.GetTransactionLogsAsync(search: "0002")).Pos);
        // A start date of tomorrow leaves the range empty for POS "31".
        Assert.Empty(await ops.GetTransactionLogsAsync(pos: "31", from: DateTime.Today.AddDays(1)));

        var detail = await ops.GetTransactionLogDetailAsync(row.LogId);
        Assert.Equal(4711, detail!.TransactionId);
        Assert.Equal("A1B2", detail.AuthCode);
        // The trama that was sent is returned unchanged as RequestPayload.
        Assert.Equal(sale.trn_trama, detail.RequestPayload);

        var back = await ops.GetEvoTransactionByPaymentIdAsync(paymentId);
        Assert.Equal("key-31", back!.IdempotencyKey);
        Assert.Equal(-1, back.trn_internal_respcode);
        Assert.True(await ops.UpdateEvoTransactionFolioAsync(paymentId, 99, "F-100"));
        // The folio set by payment id can be seen through the idempotency-key lookup.
        Assert.Equal("F-100", (await ops.GetEvoTransactionByIdempotencyKeyAsync("key-31"))!.Folio);
    }
}
