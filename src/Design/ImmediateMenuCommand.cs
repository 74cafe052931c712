/*
 * Menu command that calls its status handler each time its OLE status is read, so the handler can
 * update the command's state just before that status is returned.
 */
namespace TorraNor.Drawing.Design {
    using Cd = System.ComponentModel.Design ;
    using EventHandler = System.EventHandler ;
    using CommandID = System.ComponentModel.Design.CommandID ;
    
        public class ImmediateMenuCommand : Cd.MenuCommand {

        private StatusHandler statusHandler;

        public ImmediateMenuCommand(StatusHandler statusHandler, EventHandler invokeHandler, CommandID id) : base(invokeHandler, id) {
            this.statusHandler = statusHandler;
        }

        public override int OleStatus {
            get {
                // A null handler leaves the base status untouched.
                if (this.statusHandler != null)
                    this.statusHandler(this);
                return base.OleStatus;
            }
        }
    }
}
