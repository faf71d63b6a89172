/*
 * Stores and reads Feedback rows and their attached FeedbackEvidence in the local SQLite database
 * reached through the injected connection service. The upsert methods first call
 * CheckFeedbackExists, which matches on MobileID when it is positive and otherwise on ID. In the
 * ID case it copies the stored MobileID onto the incoming object before the following Update call.
 * Insert and Update then replace any evidence row sharing the evidence's FeedbackMobileID.
 * UpdateFeedbackIDs writes server IDs back onto rows found by MobileID, while the list-based
 * InsertFeedback and UpdateFeedback skip both the existence check and evidence handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Database;

namespace Meldaro.Services.Database
{
    public class FeedbackDataService : IFeedbackDataService
    {
        readonly IDatabaseConnectionService _connection;

        /// <summary>
        /// Re-evaluated on every access, so it always queries whatever table DbMain currently
        /// exposes.
        /// </summary>
        TableQuery<Feedback> Feedback => _connection.DbMain.Feedback;

        TableQuery<FeedbackEvidence> FeedbackEvidence => _connection.DbMain.FeedbackEvidence;


        public FeedbackDataService(IDatabaseConnectionService databaseConnectionService)
        {
            _connection = databaseConnectionService;
        }

        /// <summary>
        /// Unlike GetFeedbackByMobileID, this queries even for zero or negative values; it returns
        /// null when nothing matches.
        /// </summary>
        public Feedback GetFeedbackWithMobileID(int mobileId)
        {
            return _connection.DbMain.Feedback.FirstOrDefault(f => f.MobileID == mobileId);
        }

        /// <summary>
        /// Non-positive IDs return null without touching the database.
        /// </summary>
        public Feedback GetFeedbackByID(int id)
        {
            if (id > 0)
            {
                return _connection.DbMain.Feedback.FirstOrDefault(f => f.ID == id);
            }

            return null;
        }

        public Feedback GetFeedbackByMobileID(int mobileId)
        {
            if (mobileId > 0)
            {
                return _connection.DbMain.Feedback.FirstOrDefault(f => f.MobileID == mobileId);
            }

            return null;
        }

        /// <summary>
        /// Has a side effect: in the ID branch it overwrites feedback.MobileID, e.g. incoming
        /// MobileID 0 and ID 42 against a stored row with ID 42 and MobileID 7 sets MobileID to 7
        /// and returns true. A null feedback throws NullReferenceException on the first property
        /// read.
        /// </summary>
        public bool CheckFeedbackExists(Feedback feedback)
        {
            // MobileID is greater than 0, so check if the the Feedback exists in the local mobile database
            if (feedback.MobileID > 0)
            {
                var checkFeedback = Feedback.FirstOrDefault(e => e.MobileID == feedback.MobileID);
                return checkFeedback != null && checkFeedback.MobileID > 0;
            }

            // MobileID is not greater than 0, so check if the the Feedback exists in the local mobile database with the ID property instead
            var checkFeedback2 = Feedback.FirstOrDefault(e => e.ID == feedback.ID);

            // The ID > 0 guard stops an incoming ID of 0 from matching a stored row whose ID is
            // also 0.
            if (checkFeedback2 != null && checkFeedback2.ID > 0)
            {
                // Gets MobileID from local mobile database, as MobileID is not greater than 0 initially in this scenario
                feedback.MobileID = checkFeedback2.MobileID;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null list is ignored; items are upserted one at a time in list order.
        /// </summary>
        public void InsertUpdateFeedbacks(List<Feedback> feedbacks)
        {
            if (feedbacks != null)
            {
                foreach (var feedback in feedbacks)
                {
                    if (CheckFeedbackExists(feedback))
                    {
                        Update(feedback);
                    }
                    else
                    {
                        Insert(feedback);
                    }
                }
            }
        }

        public void InsertUpdateFeedback(Feedback feedback)
        {
            if (CheckFeedbackExists(feedback))
            {
                Update(feedback);
            }
            else
            {
                Insert(feedback);
            }
        }

        /// <summary>
        /// The feedback row is written before its evidence, and evidence is handled only when
        /// present.
        /// </summary>
        void Insert(Feedback feedback)
        {
            _connection.DbMain.Insert(feedback);

            if (feedback.FeedbackEvidence != null)
            {
                InsertFeedbackEvidenceLink(feedback);
            }
        }

        void Update(Feedback feedback)
        {
            _connection.DbMain.Update(feedback);

            if (feedback.FeedbackEvidence != null)
            {
                InsertFeedbackEvidenceLink(feedback);
            }
        }

        /// <summary>
        /// Plain inserts with no existence check and no evidence handling; a null list throws.
        /// </summary>
        public void InsertFeedback(List<Feedback> feedback)
        {
            foreach (Feedback e in feedback)
            {
                _connection.DbMain.Insert(e);
            }
        }

        public void UpdateFeedback(List<Feedback> feedback)
        {
            foreach (Feedback e in feedback)
            {
                _connection.DbMain.Update(e);
            }
        }

        public void DeleteFeedback(Feedback feedback)
        {
            _connection.DbMain.Delete(feedback);
        }

        /// <summary>
        /// Deletes every evidence row with the evidence's own FeedbackMobileID, not
        /// feedback.MobileID, then inserts the new one, so one row for that key remains. Callers
        /// must pass a feedback whose FeedbackEvidence is non-null.
        /// </summary>
        public void InsertFeedbackEvidenceLink(Feedback feedback)
        {
            FeedbackEvidence.Delete(fe => fe.FeedbackMobileID == feedback.FeedbackEvidence.FeedbackMobileID);
            _connection.DbMain.Insert(feedback.FeedbackEvidence);
        }

        /// <summary>
        /// For each incoming item, finds the local row by MobileID and stores ServerID into its ID;
        /// items with non-positive or unknown MobileID are skipped. The save goes through the
        /// private Update, so evidence is re-linked if the loaded object carries FeedbackEvidence.
        /// </summary>
        public void UpdateFeedbackIDs(List<Feedback> feedbacks)
        {
            foreach (var feedback in feedbacks)
            {
                var uFeedback = GetFeedbackByMobileID(feedback.MobileID);
                if (uFeedback == null)
                {
                    continue;
                }
                uFeedback.ID = feedback.ServerID;
                Update(uFeedback);
            }
        }

        /// <summary>
        /// Builds the object in memory only; nothing is saved until it is passed to an insert
        /// method. SentOn is stamped in UTC.
        /// </summary>
        public Feedback CreateBlankFeedback(int fromUser, int toUser, string subject, string message)
        {
            var date = DateTime.UtcNow;

            return new Feedback
            {
                FromUserID = fromUser,
                ToUserID = toUser,
                Subject = subject,
                Text = message,
                SentOn = date,
                IsHTML = true,
                IsDraft = false
            };
        }
    }
}
