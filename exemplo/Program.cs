using System;
using System.Linq;

namespace Exemplo
{
    class Program
    {
        //Faz o papel do cliente COM: host, porta, remetente, destinatário, assunto, texto e anexos
        static void Main(string[] args)
        {
            DeltaSendMail.EnviaEmail email = new DeltaSendMail.EnviaEmail();
            // Arguments 0 to 5 are required in this order; every argument after the sixth is taken
            // as an attachment path.
            email.HostSmtp = args[0];
            email.Porta = int.Parse(args[1]);
            email.RemetenteEmail = args[2];
            email.DestinatarioEmail = args[3];
            email.Assunto = args[4];
            email.TextoCorpo = args[5];
            email.Anexos = args.Skip(6).ToArray();

            Console.WriteLine(email.EnviarEmail());
        }
    }
}
