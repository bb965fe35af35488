/*
 * Exposes a COM-creatable object that a caller fills in through properties and then asks to send
 * one SMTP message by calling EnviarEmail. The constructor sets most fields to empty strings,
 * which the send method relies on for its empty-string checks. EnviarEmail reads the current state
 * to configure an SmtpClient. It then builds a MailMessage with a recipient, optional copy and
 * blind-copy addresses, an optional read-receipt header, file attachments and login credentials.
 * It returns "Ok" after a successful send, and any failure comes back as a new exception whose
 * message is the full text of the original.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;

namespace DeltaSendMail
{
    /// <summary>
    /// The ProgId lets COM clients create the object by name, and AutoDual publishes these
    /// properties and EnviarEmail on a class interface usable with both early and late binding.
    /// </summary>
    [ProgId("DeltaSendMail.EnviaEmail")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class EnviaEmail
    {
        #region Campos

        private string _hostSmtp;
        private string _remetenteEmail;
        private string _remetenteNome;
        private string _destinatarioEmail;
        private string _destinatarioNome;
        private string _assunto;
        private string _textoCorpo;
        private string _senha;
        private string _anexo;
        private string _usuario;
        private string _destinatarioCopiaEmail;
        private string _destinatarioCopiaNome;
        private string _destinatarioCopiaOcultaEmail;
        private bool _autenticacaoSsl;
        private bool _emailHtml;
        private bool _confirmacaoLeitura;
        private int _porta;
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned, which makes EnviarEmail use
        /// the single Anexo path instead.
        /// </summary>
        private string[] _anexos;

        #endregion

        #region Atributos

        public string HostSmtp
        {
            get { return _hostSmtp; }
            set { _hostSmtp = value; }
        }

        public string RemetenteEmail
        {
            get { return _remetenteEmail; }
            set { _remetenteEmail = value; }
        }

        public string RemetenteNome
        {
            get { return _remetenteNome; }
            set { _remetenteNome = value; }
        }

        public string DestinatarioEmail
        {
            get { return _destinatarioEmail; }
            set { _destinatarioEmail = value; }
        }

        public string DestinatarioNome
        {
            get { return _destinatarioNome; }
            set { _destinatarioNome = value; }
        }

        public string DestinatarioCopiaEmail
        {
            get { return _destinatarioCopiaEmail; }
            set { _destinatarioCopiaEmail = value; }
        }

        public string DestinatarioCopiaNome
        {
            get { return _destinatarioCopiaNome; }
            set { _destinatarioCopiaNome = value; }
        }

        public string DestinatarioCopiaOcultaEmail
        {
            get { return _destinatarioCopiaOcultaEmail; }
            set { _destinatarioCopiaOcultaEmail = value; }
        }

        public string Assunto
        {
            get { return _assunto; }
            set { _assunto = value; }
        }

        public string TextoCorpo
        {
            get { return _textoCorpo; }
            set { _textoCorpo = value; }
        }

        public string Senha
        {
            get { return _senha; }
            set { _senha = value; }
        }

        public string Anexo
        {
            get { return _anexo; }
            set { _anexo = value; }
        }

        public bool AutenticacaoSSL
        {
            get { return _autenticacaoSsl; }
            set { _autenticacaoSsl = value; }
        }

        public bool EmailHtml
        {
            get { return _emailHtml; }
            set { _emailHtml = value; }
        }

        public int Porta
        {
            get { return _porta; }
            set { _porta = value; }
        }

        /// <summary>
        /// Any non-null array here takes precedence over Anexo entirely, even one whose entries are
        /// all empty, so Anexo is then ignored.
        /// </summary>
        public string[] Anexos
        {
            get { return _anexos; }
            set { _anexos = value; }
        }

        public string Usuario
        {
            get { return _usuario; }
            set { _usuario = value; }
        }

        public bool ConfirmacaoLeitura
        {
            get { return _confirmacaoLeitura; }
            set { _confirmacaoLeitura = value; }
        }

        #endregion

        #region Métodos

        //Construtor padrão
        public EnviaEmail()
        {
            _hostSmtp = "";
            _remetenteEmail = "";
            _remetenteNome = "";
            _destinatarioEmail = "";
            _destinatarioNome = "";
            _assunto = "";
            _textoCorpo = "";
            _senha = "";
            _anexo = "";
            _autenticacaoSsl = false;
            _emailHtml = false;
            _porta = 0;
            _usuario = "";
            _confirmacaoLeitura = false;
            _destinatarioCopiaEmail = "";
            _destinatarioCopiaOcultaEmail = "";

        }

        //método para enviar o email
        public string EnviarEmail()
        {
            SmtpClient smtpClient = new SmtpClient();

            // A zero or negative port leaves the SmtpClient at the port it was created with; only
            // a positive value overrides it.
            if (Porta > 0)
            {
                smtpClient.Host = HostSmtp;
                smtpClient.Port = Porta;
            }
            else
            {
                smtpClient.Host = HostSmtp;
            }

            // EnableSsl turns on TLS for the SMTP connection.
            smtpClient.EnableSsl = AutenticacaoSSL;
            
            //Remetente
            MailAddress remetente = new MailAddress(RemetenteEmail, RemetenteNome);

            //Destinatário
            MailAddress destinatario = new MailAddress(DestinatarioEmail, DestinatarioNome);
            
            //Montagem da mensagem
            MailMessage mailMessage= new MailMessage(remetente, destinatario);

            // The constructor sets this to empty so an unused copy address is skipped; assigning
            // null through the property would make the Length check throw.
            if (DestinatarioCopiaEmail.Length > 0)
            {
                MailAddress destCopia = new MailAddress(DestinatarioCopiaEmail, DestinatarioCopiaNome);
                mailMessage.CC.Add(destCopia);
            }

            if (DestinatarioCopiaOcultaEmail.Length > 0)
            {
                // The blind-copy recipient is added without a display name, because the class
                // holds only its address.
                MailAddress destOculto = new MailAddress(DestinatarioCopiaOcultaEmail);
                mailMessage.Bcc.Add(destOculto);
            }

            mailMessage.IsBodyHtml = _emailHtml;
            mailMessage.Subject = Assunto;
            mailMessage.Body = TextoCorpo;

            // The Disposition-Notification-To header asks the recipient's mail program to send a
            // read receipt back to the sender address.
            if (ConfirmacaoLeitura == true)
            {
                mailMessage.Headers.Add("Disposition-Notification-To", RemetenteEmail);
            }

            if (Anexos != null)
            {
                // Empty paths and paths to files that do not exist are skipped without error; a
                // null entry passes the empty-string check and reaches FileInfo, which throws.
                foreach (String nomeAnexo in Anexos)
                {
                    if (nomeAnexo != string.Empty)
                    {
                        FileInfo arquivo = new FileInfo(nomeAnexo);
                        if (arquivo.Exists)
                        {
                            mailMessage.Attachments.Add(new Attachment(nomeAnexo));
                        }
                    }
                }
            }
            else
            {
                // Used only when Anexos is null, for example Anexo = "C:\\a.pdf" with Anexos unset
                // attaches that one file if it exists.
                if (Anexo != string.Empty)
                {
                    FileInfo arquivo = new FileInfo(Anexo);
                    if (arquivo.Exists)
                    {
                        mailMessage.Attachments.Add(new Attachment(Anexo));
                    }
                }
            }

            //Autenticação do remetente
            System.Net.NetworkCredential Credential = new NetworkCredential();

            // With no separate user name, the server login uses the sender address, so Usuario
            // only needs setting when the account name differs from RemetenteEmail.
            if (Usuario == string.Empty)
            {
                Credential.UserName = RemetenteEmail;
                Credential.Password = Senha;
            }
            else
            {
                Credential.UserName = Usuario;
                Credential.Password = Senha;
            }

            smtpClient.Credentials = Credential;

            string retorno;
            try
            {
                //Enviar a mensage
                smtpClient.Send(mailMessage);

                // Disposing the message releases the attachment file streams; this runs only after
                // a successful send.
                mailMessage.Dispose();
                retorno = "Ok";
            }
            catch (Exception ex)
            {
                // The new exception carries ex.ToString(), which includes the original type,
                // message and stack trace, as its message text, so a COM caller receives all of it
                // as the error description.
                throw new Exception(ex.ToString());
            }

            // Reached only when Send succeeded, so the value is always "Ok".
            return retorno;  
        }
        #endregion
    }
}
