/*
 * Runs the Steam auth-ticket exchange with one peer over a NetworkTransport. InitPlayer sets the
 * peer and resets the flags and times. StartAuthPlayer gets this user's ticket and sends it.
 * HandleMessage takes the peer's ticket, begins a Steam auth session with it, and sends this
 * user's ticket if that has not been done yet. OnBeginAuthResponse records Steam's verdict for
 * that peer. BIsAuthOk turns these flags and times into pass or fail, and EndGame cancels the
 * ticket, ends the session and closes the connection.
 */
using UnityEngine;
using Steamworks;

public class P2PAuthPlayer {

       protected Callback<ValidateAuthTicketResponse_t> m_BeginAuthResponse;

       protected NetworkTransport networkTransport;

       public P2PAuthPlayer (NetworkTransport transport) {
               m_BeginAuthResponse = Callback<ValidateAuthTicketResponse_t>.Create( OnBeginAuthResponse );

               networkTransport = transport;
       }

       /// <summary>
       /// Steam's validation result, only meaningful once haveAnswer is true.
       /// </summary>
       EAuthSessionResponse authSessionResponse;
       float answerTime;
       bool haveAnswer;

       CSteamID steamID = new CSteamID();
       bool sentTicket;
       bool submittedHisTicket;

       /// <summary>
       /// Fixed 1024-byte buffers hold the ticket given to the peer and the ticket received from
       /// it. The matching length fields give the used size.
       /// </summary>
       byte[] arrTicketIGaveThisUser = new byte[1024];
       uint ticketIGaveThisUserLength;

       byte[] arrTicketHeGaveMe = new byte[1024];
       uint ticketHeGaveMeLength;

       /// <summary>
       /// Both times are Time.unscaledTime seconds, for the 30-second timeouts in BIsAuthOk.
       /// </summary>
       float connectTime;
       float ticketTime;

       HAuthTicket authTicketIGaveThisUser;
       EBeginAuthSessionResult beginAuthSessionResult;

       private void OnDestroy() {
               DestroyPlayer();
       }

       public void DestroyPlayer () {
               // EndGame runs before networkTransport is cleared, because it closes the peer
               // connection through it.
               EndGame();
               m_BeginAuthResponse.Dispose();
               if ( networkTransport != null ) {
                       networkTransport.CloseConnection(SteamUser.GetSteamID());
                       networkTransport = null;
               }
       }

       void OnBeginAuthResponse (ValidateAuthTicketResponse_t pCallback) {
               // Callbacks for other Steam IDs are ignored, so only the current peer's verdict is
               // stored.
               if(steamID == pCallback.m_SteamID) {
                       Debug.Log( string.Format("P2P:: Received steam response for account={0}", steamID.GetAccountID().m_AccountID ) );
                       answerTime = Time.unscaledTime;
                       haveAnswer = true;
                       authSessionResponse = pCallback.m_eAuthSessionResponse;
               }
       }

       /// <summary>
       /// Resetting the ticket length to 0 makes the next StartAuthPlayer request a fresh ticket.
       /// </summary>
       public void InitPlayer (CSteamID steamID) {

               this.steamID = steamID;

               sentTicket = false;
               submittedHisTicket = false;
               haveAnswer = false;

               connectTime = Time.unscaledTime;
               ticketIGaveThisUserLength = 0;
               ticketHeGaveMeLength = 0;
       }

       public void StartAuthPlayer () {
               // A ticket already obtained since InitPlayer is reused rather than requested again.
               if (ticketIGaveThisUserLength == 0) {
                       authTicketIGaveThisUser = SteamUser.GetAuthSessionTicket( arrTicketIGaveThisUser, arrTicketIGaveThisUser.Length, out ticketIGaveThisUserLength );
               }

               sentTicket = networkTransport.SendTicket( SteamUser.GetSteamID(), steamID, arrTicketIGaveThisUser );
               ticketTime = Time.unscaledTime;
       }

       /// <summary>
       /// Returns true when the Steam ID is invalid or while the peer is still within its limits.
       /// It fails when 30 s pass after connecting with nothing sent or received, the peer's ticket
       /// is refused, Steam's answer is not OK, or 30 s pass after sending without a ticket back.
       /// For example, a ticket sent at t=10 with none received by t=41 fails.
       /// </summary>
       private bool BIsAuthOk() {

               if (steamID.IsValid() ) {
                       if (!sentTicket && !submittedHisTicket && Time.unscaledTime - connectTime > 30)
                       {
                               Debug.LogWarning( string.Format("P2P:: Nothing received for account={0}", steamID.GetAccountID().m_AccountID  ) );
                               return false;
                       }

                       if ( submittedHisTicket && beginAuthSessionResult != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK )
                       {
                               Debug.Log( string.Format("P2P:: Ticket from account={0} was bad", steamID.GetAccountID().m_AccountID ) );
                               return false;
                       }

                       if ( haveAnswer && authSessionResponse != EAuthSessionResponse.k_EAuthSessionResponseOK )
                       {
                               Debug.Log( string.Format("P2P:: Steam response for account={0} was bad", steamID.GetAccountID().m_AccountID ) );
                               return false;
                       }

                       if ( sentTicket && !submittedHisTicket && Time.unscaledTime - ticketTime > 30 ) {
                               Debug.LogWarning( string.Format("P2P:: No ticket received for account={0}", steamID.GetAccountID().m_AccountID  ) );
                               return false;
                       }
               }
               return true;
       }



       /// <summary>
       /// The flags are cleared after cancelling the ticket and ending the session, so a repeated
       /// call skips those steps but still closes the connection.
       /// </summary>
       public void EndGame () {
               if (sentTicket) {
                       SteamUser.CancelAuthTicket( authTicketIGaveThisUser );
                       sentTicket = false;
               }

               if (submittedHisTicket) {
                       SteamUser.EndAuthSession( steamID );
                       submittedHisTicket = false;
               }

               if ( steamID.IsValid() ) {
                       networkTransport.CloseConnection( steamID );
               }
       }

       public bool HandleMessage (EMessage eMsg, byte[] message) {
               switch (eMsg) {
                       case EMessage.k_EMsgP2PSendingTicket: {
                                       MsgP2PSendingTicket_t data = BaseMsgServer.ReadMessage<MsgP2PSendingTicket_t>(message);
                                       // A ticket whose embedded Steam ID is not the current
                                       // peer's is rejected with false and is not stored.
                                       if (data.GetSteamID() != steamID.m_SteamID) {
                                               return false;
                                       }

                                       ticketHeGaveMeLength = data.GetTokenLen();

                                       // The token bytes are cloned so the stored ticket does not
                                       // share the message's array.
                                       arrTicketHeGaveMe = data.GetTokenPtr().Clone() as byte[];
                                       beginAuthSessionResult = SteamUser.BeginAuthSession( arrTicketHeGaveMe, (int)ticketHeGaveMeLength, steamID );

                                       submittedHisTicket = true;
                                       Debug.Log( string.Format("P2P:: ReceivedTicket from account={0}", steamID.GetAccountID().m_AccountID  ) );
                                       // Replying with this user's ticket when none has been sent
                                       // yet lets either side start the exchange.
                                       if (!sentTicket) {
                                               StartAuthPlayer();
                                       }
                                       return true;
                       }
               }
               Debug.Log("P2P:: Received unknown message on our listen socket\n");
               return false;
       }

       CSteamID GetSteamID () {
               return steamID;
       }
}
