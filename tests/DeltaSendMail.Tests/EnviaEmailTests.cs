/*
 * Runs EnviaEmail against an in-process netDumbster SMTP server that each test instance starts and
 * disposes, so every test sees only the messages it sent itself. A static constructor first
 * registers a custom part type for application/octet-stream with MimeKit's default parser, so that
 * parsed attachments carry a Content-ID. NovoEmail builds a minimal message aimed at that server.
 * Each test adjusts the message, calls EnviarEmail and then inspects what the server received.
 */
using System;
using System.IO;
using MimeKit;
using MimeKit.Utils;
using netDumbster.smtp;
using Xunit;

namespace DeltaSendMail.Tests
{
    public class EnviaEmailTests : IDisposable
    {
        /// <summary>
        /// NovoEmail reads this server's Configuration.Port instead of a fixed port number.
        /// </summary>
        private readonly SimpleSmtpServer _servidor = SimpleSmtpServer.Start();

        //No Mono, o netDumbster 3.1.1 rejeita anexos recebidos sem Content-ID (ContentId nulo);
        //o parser do MimeKit que ele usa passa a dar um Content-ID a cada anexo
        private class AnexoComContentId : MimePart
        {
            public AnexoComContentId(MimeEntityConstructorArgs args) : base(args)
            {
                // Each parsed attachment gets a freshly generated message id as its Content-ID.
                ContentId = MimeUtils.GenerateMessageId();
            }
        }

        static EnviaEmailTests()
        {
            // The registration goes into ParserOptions.Default, so it changes every later parse of
            // this MIME type in the process, not only the parses made by this class.
            ParserOptions.Default.RegisterMimeType("application/octet-stream", typeof(AnexoComContentId));
        }

        public void Dispose()
        {
            // Stops the server after each test.
            _servidor.Dispose();
        }

        //Mensagem mínima apontada para o servidor de teste
        private EnviaEmail NovoEmail()
        {
            EnviaEmail email = new EnviaEmail();
            email.HostSmtp = "localhost";
            email.Porta = _servidor.Configuration.Port;
            email.RemetenteEmail = "loja@loja.com.br";
            email.DestinatarioEmail = "cliente@cliente.com.br";
            email.Assunto = "Pedido 123";
            email.TextoCorpo = "Seu pedido foi enviado.";
            return email;
        }

        [Fact]
        public void EnviarEmail_EntregaMensagemComNomesCopiasEConfirmacao()
        {
            EnviaEmail email = NovoEmail();
            email.RemetenteNome = "Loja";
            email.DestinatarioNome = "Cliente";
            email.TextoCorpo = "<p>Seu pedido foi enviado.</p>";
            email.EmailHtml = true;
            email.ConfirmacaoLeitura = true;
            email.DestinatarioCopiaEmail = "gerente@loja.com.br";
            email.DestinatarioCopiaNome = "Gerente";
            email.DestinatarioCopiaOcultaEmail = "auditoria@loja.com.br";

            Assert.Equal("Ok", email.EnviarEmail());

            SmtpMessage mensagem = Assert.Single(_servidor.ReceivedEmail);
            Assert.Equal("\"Loja\" <loja@loja.com.br>", mensagem.Headers["From"]);
            Assert.Equal("\"Cliente\" <cliente@cliente.com.br>", mensagem.Headers["To"]);
            Assert.Equal("\"Gerente\" <gerente@loja.com.br>", mensagem.Headers["Cc"]);
            Assert.Equal("Pedido 123", mensagem.Subject);
            Assert.Contains("Content-Type: text/html", mensagem.Data);
            Assert.Contains("<p>Seu pedido foi enviado.</p>", mensagem.Data);
            Assert.Equal("loja@loja.com.br", mensagem.Headers["Disposition-Notification-To"]);
            Assert.Equal("auditoria@loja.com.br", Assert.Single(mensagem.BccAddresses).Address);
            // The Bcc address reaches the server only as an envelope recipient and must not appear
            // anywhere in the message data.
            Assert.DoesNotContain("auditoria@loja.com.br", mensagem.Data);
        }

        [Fact]
        public void EnviarEmail_AnexaArquivosExistentesDeAnexosOuAnexo()
        {
            string arquivo = Path.GetTempFileName();
            File.WriteAllText(arquivo, "conteudo do anexo");
            try
            {
                EnviaEmail email = NovoEmail();
                // The empty entry and the missing path are expected to be skipped, leaving the
                // real file as the only attachment.
                email.Anexos = new string[] { arquivo, "", Path.Combine(Path.GetTempPath(), "nao-existe.txt") };
                email.EnviarEmail();

                email = NovoEmail();
                email.Anexo = arquivo;
                email.EnviarEmail();

                SmtpMessage[] mensagens = _servidor.ReceivedEmail;
                Assert.Equal(2, mensagens.Length);
                foreach (SmtpMessage mensagem in mensagens)
                {
                    // Two parts means the body plus exactly one attachment, for both the Anexos
                    // array and the single Anexo.
                    Assert.Equal(2, mensagem.MessageParts.Length);
                    Assert.Contains(Path.GetFileName(arquivo), mensagem.MessageParts[1].HeaderData);
                }
            }
            finally
            {
                File.Delete(arquivo);
            }
        }

        [Fact]
        public void EnviarEmail_FalhaDoServidorViraExceptionComACausa()
        {
            EnviaEmail email = NovoEmail();
            email.AutenticacaoSSL = true;

            // With AutenticacaoSSL set against a server without secure connections, EnviarEmail
            // throws a plain Exception carrying the server's cause instead of returning a result
            // such as "Ok".
            Exception erro = Assert.Throws<Exception>(() => email.EnviarEmail());

            Assert.Contains("does not support secure connections", erro.Message);
            // A failed send must leave nothing delivered.
            Assert.Equal(0, _servidor.ReceivedEmailCount);
        }
    }
}
